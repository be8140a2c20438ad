using ePracownik_out.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace ePracownik_out.Data
{
    /// <summary>
    /// Czas pracy pracowników w systemie kadrowym i w programie płacowym.
    /// </summary>
    public class WorkTimeRepository
    {
        public async Task<List<WorkTimeModel>> GetWorkTimeForEmployees(string kipConnectionString, DateTime startDate, DateTime? lastSynchronizationTime, string synchronizationTemplates)
        {
            throw new NotImplementedException();
        }

        public async Task<WorkTimeDefinitionModel> GetPatternDefinitions(string kipConnectionString, DateTime? lastSynchronizationTime)
        {
            throw new NotImplementedException();
        }

        public void DeleteRedundantWorkTime(string kipConnectionString)
        {
            throw new NotImplementedException();
        }

        public async Task<(List<WorkTimeModel>, HttpStatusCode)> GetR2PWorkTimeForEmployees(R2PWorkTimePatternInstanceModel connectionParams)
        {
            throw new NotImplementedException();
        }

        public async Task<(WorkTimeDefinitionModel, HttpStatusCode)> GetR2PPatternDefinitions(R2PWorkTimePatternDefinitionModel connectionParams)
        {
            throw new NotImplementedException();
        }
    }
}
