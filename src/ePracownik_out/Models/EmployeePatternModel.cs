/*
 * Links an employee id to a pattern id for the period from StartDate to FinishDate.
 */
using System;

namespace ePracownik_out.Models
{
    public class EmployeePatternModel
    {
        public int EmployeeId { get; set; }
        public int PatternId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }
}
