/*
 * Copies HR data from incoming models into R2 tables through R2PAPI: grouped element records and
 * single personnel fields, leave and absence events, deletion of leave events, and monthly work
 * schedules. Each public method opens the R2 connection with the credentials in its model. It then
 * opens the tables it needs and walks the input collection, locating the employee by X_I before
 * writing anything for that employee. Each record is written by edit or insert, field setters and
 * a post. After a successful open, every return path closes the connection first, including the
 * outer catch blocks. Failures on single records are logged or stored on the item and skipped, so
 * the rest of the batch continues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ePracownik_out.Logging;
using ePracownik_out.Models;
using ePracownik_out.R2Platnik;
using mxKD;
using Newtonsoft.Json;

namespace ePracownik_out.Data
{
    /// <summary>
    /// Has no fields. Each public method opens and closes its own connection, so a call depends
    /// only on the model passed to it, and the methods can be called in any order.
    /// </summary>
    public class R2PUpdateDataRepository
    {
        /// <summary>
        /// Writes HR field values to R2 for grouped elements such as addresses, bank accounts and
        /// contracts, then for single personnel fields. It returns the records that were posted,
        /// each with Status set to true. Null means the connection could not be opened.
        /// </summary>
        public List<HRData> SaveHRDataCollection(UpdateR2PlatnikHRDataModel connectionParams)
        {
            // If this collection is null, the Where below throws. The outer catch then logs the
            // error, closes the connection and returns the still empty updatedData list.
            var hrDataCollection = connectionParams.HRDataCollection;
            var updatedData = new List<HRData>();
            // X_I of the SKLADNIK row used to find the salary slot in a work contract. It is
            // declared outside all loops, so it stays 0 until the query below finds a row and then
            // carries its value into later groups.
            int defId = 0;
            // True means the group edits the element table's current record, false means it
            // inserts a new one. It is reset to true at the start of every group and only the
            // contract branch sets it to false.
            bool status = true;
            // start and finish come from the first record of each group and are written only for
            // contract elements, as OkresOd and OkresDo.
            DateTime finish = DateTime.MinValue;
            DateTime start = DateTime.MinValue;

            try
            {
                int employeeTable;
                // A null result from OpenConnections counts as a failure, the same as false.
                bool connectionOpened = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) ?? false;

                if (!connectionOpened)
                {
                    // Returns null without calling CloseConnections. Callers can tell this apart
                    // from an empty list, which means the connection worked but nothing was
                    // posted.
                    return null;
                }
                // This one buffer receives the R2PAPI error text after each failed call for the
                // whole method, and the same text is then logged.
                StringBuilder lastError = new StringBuilder(16384);


                // Collects the distinct non-empty parent names, one per grouped element. For
                // example, three address records with parent "Adres zamieszkania" and two records
                // with an empty parent give one element name here; the two empty-parent records go
                // to the ungrouped pass below.
                var groupedHRDataCollection = hrDataCollection.Where(c => c.ParentComponentName != "").Select(c => c.ParentComponentName).Distinct();

                // Records with an empty parent are single fields. They are written one by one
                // after every grouped element has been processed.
                var unGroupedHRDataCollection = hrDataCollection.Where(c => c.ParentComponentName == "");


                
                    // Each element name is handled on its own: its table is opened once and shared
                    // by the groups of all employees for that element.
                    foreach(var elemName in groupedHRDataCollection)
                    {
                        int elementHandle;
                        // compose grouped records for element
                        var composedCollection = hrDataCollection.Where(c => c.ParentComponentName == elemName).GroupBy(e => e.EmployeeId).ToList();

                        // An unknown element name is logged and skipped. The other elements
                        // continue.
                        if(!R2HRComponentsHelper.CzyIstniejeDefinicjaElementuZgrupowanego(elemName))
                        {
                            CustomLogging.LogMessage(
                               CustomLogging.TracingLevel.ERROR,
                               $"Nieobsługiwany rodzaj elementu zgrupowanego: {elemName}");
                            continue;
                        }

                        // The kind picks the table to open, whether a contract id is needed, and
                        // whether OkresOd/OkresDo are written.
                        var rodzajElementuZgrupowanego = R2HRComponentsHelper.SprawdzRodzajElementuZgrupowanego(elemName);

                        try
                        {
                            // OpenTableForElementZgrupowany throws ArgumentException for a kind it
                            // has no table for. The catch below turns that into an early return.
                            elementHandle = this.OpenTableForElementZgrupowany(rodzajElementuZgrupowanego);
                        }
                        catch (Exception ex)
                        {
                            CustomLogging.LogMessage(
                               CustomLogging.TracingLevel.ERROR,
                               $"Błąd: OpenTableForElementZgrupowany(rodzajElementuZgrupowanego)");
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                ex);
                            // If the element table cannot be opened, processing stops with only
                            // what was saved so far.
                            R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                            return updatedData;
                        }

                        // For address elements the prefix is prepended to every field name of the
                        // group. For example, "Adres zamieszkania" gives "Z", so field name F
                        // becomes ZF; other elements get an empty prefix and use the field names
                        // unchanged.
                        var apiPrefix = GetApiPrefix(elemName);

                        foreach (var grouping in composedCollection)
                        {
                            // now we're at group level

                            status = true;

                            // A GroupBy group always has at least one record, so FirstOrDefault is
                            // not null here. Only the first record's Start and Finish are used for
                            // the whole group.
                            start = grouping.FirstOrDefault().Start;
                            // A Finish equal to the maximum KIP date is replaced by the maximum R2
                            // date; any other Finish is kept as is.
                            finish = grouping.FirstOrDefault().Finish == R2PAPICommon.GetMaxKIPDateValue() ? R2PAPICommon.GetMaxR2DateValue() : grouping.FirstOrDefault().Finish;

                            // Opens the employee table filtered to the single employee of this
                            // group. A new handle is taken for every group.
                            employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, $"[X_I]={grouping.Key}");

                            if (employeeTable == 0)
                            {
                                R2PAPI.GetLastError(lastError);
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    $"Błąd: SaveHRDataCollection [R2PAPI.OpenTable(PRACOWNICY)]");

                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    lastError.ToString());
                                // Processing stops with the records already posted in earlier
                                // groups and elements.
                                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                                return updatedData;
                            }
                             

                            // Positions the employee record before the element table is edited or
                            // inserted. If the employee is not found, the code does not touch the
                            // element table for this group.
                            if (!R2PAPI.TableLocate(employeeTable, "X_I", grouping.Key, false))
                            {
                                R2PAPI.GetLastError(lastError);
                                CustomLogging.LogMessage(
                                     CustomLogging.TracingLevel.ERROR,
                                     $"Błąd: SaveHRDataCollection [R2PAPI.TableLocate(PracT, X_I, {grouping.Key})]");

                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    lastError.ToString());
                                // A missing employee skips only his own group of this element.
                                continue;
                            }

                            // Contract elements carry their own id in the "id umowy" record. That
                            // id decides whether an existing contract row is edited or a new one
                            // is inserted.
                            if (rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace || rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaZlecenia || rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaODzielo)
                            {
                                // Looks up the "id umowy" component inside this employee's group.
                                var iduProperty = grouping.FirstOrDefault(x => x.ComponentName == "id umowy");


                                // A group without an "id umowy" record, or whose value does not
                                // parse as int, is skipped without a log entry.
                                if (iduProperty == null || !int.TryParse(iduProperty.Value, out int iduVal))
                                {
                                    continue;
                                }

                                // A positive id must match an existing contract row, and locating
                                // it makes that row current for the TableEdit below. An id of 0 or
                                // less switches the group to insert.
                                if (iduVal > 0)
                                {
                                    // If no contract row has this X_I, the group is logged and
                                    // skipped, and nothing is written for it.
                                    if (!R2PAPI.TableLocate(elementHandle, "X_I", iduVal, false))
                                    {
                                        R2PAPI.GetLastError(lastError);
                                        CustomLogging.LogMessage(
                                            CustomLogging.TracingLevel.ERROR,
                                            $"Błąd: DeleteHREventsCollection [R2PAPI.TableLocate(KartaUrlopowaT, X_I, {iduVal})]");

                                        CustomLogging.LogMessage(
                                            CustomLogging.TracingLevel.ERROR,
                                            lastError.ToString());
                                        continue;
                                    }

                                }
                                else
                                {
                                    // This makes the branch below call TableInsert instead of
                                    // TableEdit, so a new contract row is created.
                                    status = false;
                                }
                                // Only work contracts need the SKLADNIK id, because only they map
                                // "kwota wynagrodzenia zasadniczego" to one of the X_ISkl slots.
                                // The query runs again for every group.
                                if (rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace)
                                {
                                    var query = "SELECT [X_I] as id FROM SKLADNIK WHERE Nazwa = 'płaca zasadnicza'";

                                    var queryHandle = R2PAPI.OpenQuery(query, true);

                                    // Only a positive handle is read. If the query returns no row,
                                    // defId keeps its earlier value, which is 0 before any row has
                                    // been found.
                                    if (queryHandle > 0)
                                    {
                                        R2PAPI.TableFirst(queryHandle);
                                        if (!R2PAPI.TableEOF(queryHandle))
                                        {
                                            defId = R2PAPI.GetTableFieldAsInteger(queryHandle, "id");
                                        }
                                    }
                                    R2PAPI.QueryClose(queryHandle);
                                }
                            }
                            // Non-contract elements never set status to false, so they always edit
                            // the current record of the element table.
                            if (status)
                            {
                                if (!R2PAPI.TableEdit(elementHandle))
                                {
                                    R2PAPI.GetLastError(lastError);
                                    CustomLogging.LogMessage(
                                        CustomLogging.TracingLevel.ERROR,
                                        $"Błąd: SaveHRDataCollection [R2PAPI.TableEdit({rodzajElementuZgrupowanego})]");

                                    CustomLogging.LogMessage(
                                        CustomLogging.TracingLevel.ERROR,
                                        lastError.ToString());
                                    // A failed edit skips the group before any field is written,
                                    // and the group is not added to the result.
                                    continue;
                                }
                            }
                            else
                            {
                                // New contract rows are inserted here, and the dates and fields
                                // below fill that inserted row.
                                if (!R2PAPI.TableInsert(elementHandle))
                                {
                                    R2PAPI.GetLastError(lastError);
                                    CustomLogging.LogMessage(
                                        CustomLogging.TracingLevel.ERROR,
                                        $"Błąd: SaveHRDataCollection [R2PAPI.TableInsert({rodzajElementuZgrupowanego})]");

                                    CustomLogging.LogMessage(
                                        CustomLogging.TracingLevel.ERROR,
                                        lastError.ToString());
                                    continue;
                                }
                            }

                            // The contract period is written before the field values, so any
                            // component that maps to the same field name overwrites it in the loop
                            // below.
                            if (rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace || rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaZlecenia || rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaODzielo)
                            {

                                R2PAPI.SetTableFieldAsDate(elementHandle, "OkresOd", start);
                                R2PAPI.SetTableFieldAsDate(elementHandle, "OkresDo", finish);
                            }




                            // Each record of the group sets one field on the same row. The row is
                            // posted only once, after all fields are set.
                            foreach (var dataPerEmployee in grouping)
                            {
                                // Zapisywanie zbiorczo

                                // na poziomie reccy

                                var fieldName = R2HRComponentsHelper.HRComponents
                                    .FirstOrDefault(x => x.Value.Item1 == dataPerEmployee.ComponentName).Value
                                    .Item2;
                                // The three lookups search HRComponents for the entry whose Item1
                                // equals the component name. From it they take Item2 as the field
                                // name, Item4 as the field type and Item5 as the flag that decides
                                // whether the value is written at all.
                                var fieldType = R2HRComponentsHelper.HRComponents
                                    .FirstOrDefault(x => x.Value.Item1 == dataPerEmployee.ComponentName).Value
                                    .Item4;
                                var notEmpty = R2HRComponentsHelper.HRComponents
                                    .FirstOrDefault(x => x.Value.Item1 == dataPerEmployee.ComponentName).Value
                                    .Item5;

                                // if elementName == zatrudniony na ..., mapuj wynagrodzenie zasadnicze
                                // właściwe pole gdzie skladniok - płaca zasadnicza
                                if (rodzajElementuZgrupowanego == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace &&
                                       dataPerEmployee.ComponentName == "kwota wynagrodzenia zasadniczego")
                                {
                                    // Scans X_ISkl01 to X_ISkl20 for the slot that holds defId and
                                    // puts its two-digit number in place of "?" in the field name.
                                    // For example, a match in slot 7 turns a name with "?" into
                                    // one ending in "07". With no match the "?" stays in the name.
                                    for (int i = 1; i <= 20; i++)
                                    {
                                        var value = R2PAPI.GetTableFieldAsInteger(elementHandle, $"X_ISkl{i.ToString("00")}");
                                        if (value == defId)
                                        {
                                            fieldName = fieldName.Replace("?", i.ToString("00"));
                                            break;
                                        }
                                    }
                                }

                                // When Item5 is false the value is not written, but the record
                                // still ends up with Status true and in the result if the group's
                                // post succeeds.
                                if (notEmpty)
                                {
                                    // The field type picks the typed setter. The string is
                                    // converted with the Convert methods, which use the current
                                    // culture. A value that does not convert throws, and the outer
                                    // catch then ends the whole call.
                                    switch (fieldType)
                                    {
                                        case MxKdTypParametruElementu.MxKdParametrElementuNapis:
                                            R2PAPI.SetTableFieldAsString(elementHandle, $"{apiPrefix}{fieldName}", dataPerEmployee.Value);
                                            break;
                                        case MxKdTypParametruElementu.MxKdParametrElementuPusty:
                                            // MxKdParametrElementuPusty values are written as
                                            // floats, so the string must parse as a double in the
                                            // current culture.
                                            R2PAPI.SetTableFieldAsFloat(elementHandle, $"{apiPrefix}{fieldName}", Convert.ToDouble(dataPerEmployee.Value));
                                            break;
                                        case MxKdTypParametruElementu.MxKdParametrElementuData:
                                            R2PAPI.SetTableFieldAsDate(elementHandle, $"{apiPrefix}{fieldName}", Convert.ToDateTime(dataPerEmployee.Value));
                                            break;
                                        case MxKdTypParametruElementu.MxKdParametrElementuSlownik:
                                            // Slownik values are written as integers, so the
                                            // string must parse as an int.
                                            R2PAPI.SetTableFieldAsInteger(elementHandle, $"{apiPrefix}{fieldName}", Convert.ToInt32(dataPerEmployee.Value));                                     
                                            break;
                                        default:
                                            // Any other field type is written as a string,
                                            // unchanged.
                                            R2PAPI.SetTableFieldAsString(elementHandle, $"{apiPrefix}{fieldName}", dataPerEmployee.Value);
                                            break;
                                    }
                                }
                            }


                            // One post per group saves all the fields set above. A failed post
                            // logs the error, and the group's records get no Status and do not
                            // appear in the result.
                            if (!R2PAPI.TablePost(elementHandle))
                            {
                                R2PAPI.GetLastError(lastError);
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    $"Błąd: SaveHRDataCollection [R2PAPI.TablePost({rodzajElementuZgrupowanego})]");

                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    lastError.ToString());
                            }
                            else
                            {
                                // Marks every record of the posted group, including "id umowy",
                                // and adds them all to the result.
                                grouping.ToList().ForEach(x => x.Status = true);
                                updatedData.AddRange(grouping);
                            }


                        }

                    }
                

                // Ungrouped records are written one field per post, each with its own employee
                // lookup.
                foreach (var element in unGroupedHRDataCollection)
                {

                    // Opens the employee table filtered to this record's employee, the same way as
                    // in the grouped pass.
                    employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, $"[X_I]={element.EmployeeId}");

                    if (employeeTable == 0)
                    {
                        R2PAPI.GetLastError(lastError);
                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            $"Błąd: SaveHRDataCollection [R2PAPI.OpenTable(PRACOWNICY)]");
                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            lastError.ToString());
                        // An open failure stops the remaining ungrouped items and returns partial
                        // results.
                        R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                        return updatedData;
                    }

                    // A missing employee skips only this record; the next ungrouped record is
                    // still tried.
                    if (!R2PAPI.TableLocate(employeeTable, "X_I", element.EmployeeId, false))
                    {
                        R2PAPI.GetLastError(lastError);
                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            $"Błąd: SaveHRDataCollection [R2PAPI.TableLocate(PracT, X_I, {element.EmployeeId})]");

                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            lastError.ToString());
                        continue;
                    }

                    // The component name picks the table. A name that OpenTableForElementKadrowy
                    // does not know throws ArgumentException, which reaches the outer catch and
                    // ends the whole call with the records posted so far.
                    var tabHandle = OpenTableForElementKadrowy(element.ComponentName);

                    // Ungrouped fields only edit an existing record; there is no insert path here.
                    if (!R2PAPI.TableEdit(tabHandle))
                    {
                        R2PAPI.GetLastError(lastError);
                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            $"Błąd: SaveHRDataCollection [R2PAPI.TableEdit({element.ComponentName})]");

                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            lastError.ToString());
                        continue;
                    }

                    // Same HRComponents lookup as in the grouped pass. Here the field name gets no
                    // prefix and no slot substitution.
                    var fieldName = R2HRComponentsHelper.HRComponents
                                    .FirstOrDefault(x => x.Value.Item1 == element.ComponentName).Value
                                    .Item2;
                    var fieldType = R2HRComponentsHelper.HRComponents
                                    .FirstOrDefault(x => x.Value.Item1 == element.ComponentName).Value
                                    .Item4;
                    var notEmpty = R2HRComponentsHelper.HRComponents
                    .FirstOrDefault(x => x.Value.Item1 == element.ComponentName).Value
                    .Item5;


                    // Unlike the grouped pass, a record whose Item5 flag is false is not posted,
                    // so it is never added to the result.
                    if (notEmpty)
                    {
                        switch (fieldType)
                        {
                            case MxKdTypParametruElementu.MxKdParametrElementuNapis:
                                R2PAPI.SetTableFieldAsString(tabHandle, fieldName, element.Value);
                                break;
                            case MxKdTypParametruElementu.MxKdParametrElementuPusty:
                                R2PAPI.SetTableFieldAsFloat(tabHandle, fieldName, Convert.ToDouble(element.Value));
                                break;
                            case MxKdTypParametruElementu.MxKdParametrElementuData:
                                R2PAPI.SetTableFieldAsDate(tabHandle, fieldName, Convert.ToDateTime(element.Value));
                                break;
                            case MxKdTypParametruElementu.MxKdParametrElementuSlownik:
                                R2PAPI.SetTableFieldAsInteger(tabHandle, fieldName, Convert.ToInt32(element.Value));
                                break;
                            default:
                                R2PAPI.SetTableFieldAsString(tabHandle, fieldName, element.Value);
                                break;
                        }

                        // Each ungrouped field is posted on its own. A failure affects only this
                        // record.
                        if (!R2PAPI.TablePost(tabHandle))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: SaveHRDataCollection [R2PAPI.TablePost({element.ComponentName})]");

                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                        }
                        else
                        {
                            // Status is set only after a successful post, so the returned list
                            // holds only confirmed writes.
                            element.Status = true;
                            updatedData.Add(element);

                        }
                    }



                }


                
                // Normal end: every grouped and ungrouped record has been tried.
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);


                return updatedData;
            }
            catch (Exception ex)
            {
                // Any exception lands here, including conversion errors and unknown component
                // names. The connection is closed and the records already posted are returned.
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    $"Błąd: R2PUpdateDataRepository.SaveHRDataCollection");
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    ex);
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return updatedData;
            }
        }

        /// <summary>
        /// Writes each event as a row in KARTA URLOPOWA when its name matches an HREventDefinitions
        /// entry, and in NIEOBECNOŚCI when it matches an HRAbsenceDefinitions entry. Status, Error
        /// and Guid are set on the input items themselves, and the same list is returned. Null
        /// means the connection or one of the two checked tables could not be opened.
        /// </summary>
        public List<HREvent> SaveHREventsCollection(UpdateR2PlatnikHREventModel connectionParams)
        {
            try
            {
                // A null result from OpenConnections counts as a failure. The method returns null
                // without closing anything.
                bool connectionOpened = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) ?? false;

                if (!connectionOpened)
                {
                    return null;
                }
                StringBuilder lastError = new StringBuilder(16384);

                // The employee table is opened with no filter, so each event can locate its
                // employee by X_I in the same handle.
                var employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                if (employeeTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveHREventsCollection [R2PAPI.OpenTable(PRACOWNICY)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return null;
                }

                // If this table cannot be opened, the method closes the connection and returns
                // null before any event is touched.
                var currentEmploymentTable = R2PAPI.OpenTable("AKTUALNE ZATRUDNIENIE", false);
                if (currentEmploymentTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveHREventsCollection [R2PAPI.OpenTable(AKTUALNE ZATRUDNIENIE)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return null;
                }

                // Opened once and reused for every leave event in the loop.
                var leaveTable = R2PAPI.OpenTable("KARTA URLOPOWA", false);

                // Each item has its own try, so an exception in one event is recorded on that item
                // and the loop goes on.
                foreach (var item in connectionParams.HREventCollection)
                {
                    // Error is cleared and Status is set to false at the start. An item that stops
                    // early keeps Status false, usually with the R2PAPI error text in Error.
                    item.Error = "";
                    try
                    {
                        item.Status = false;
                        // Locating the employee makes that employee current before any row is
                        // inserted for the event.
                        if (!R2PAPI.TableLocate(employeeTable, "X_I", item.EmployeeId, false))
                        {
                            R2PAPI.GetLastError(lastError);
                            item.Error = lastError.ToString();
                            continue;
                        }


                        



                        // The match compares EventName with Item1 of each leave definition. An
                        // event name that also matches an absence definition is written to both
                        // tables, and Guid ends up from the absence row.
                        if (R2HRComponentsHelper.HREventDefinitions.Values.Where(ev => ev.Item1 == item.EventName).Count() > 0)
                        {
                            // A failed insert leaves Status false and stores the error text on the
                            // item.
                            if (!R2PAPI.TableInsert(leaveTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                continue;
                            }
                            // A missing DeputyId falls back to the employee himself.
                            R2PAPI.SetTableFieldAsInteger(leaveTable, "X_IZastepca", item.DeputyId ?? item.EmployeeId);

                            // The value of EventType is turned into the EKWIWALENT flag: 0 gives
                            // false and any other value gives true.
                            R2PAPI.SetTableFieldAsBoolean(leaveTable, "EKWIWALENT", Convert.ToBoolean(item.EventType));
                            // Only events of type 1 get hours. Other types keep only the dates set
                            // below.
                            if (item.EventType == 1)
                            {
                                // Start and Finish are Unix milliseconds converted to local time.
                                // Only the hour and minute are kept, on one fixed date, so the
                                // subtraction below gives the time-of-day difference. For example,
                                // 09:15 to 13:45 gives IL_GODZ 270.
                                DateTime hourFrom = new DateTime(1899, 12, 30, DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime.Hour, DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime.Minute, 0);
                                DateTime hourTo = new DateTime(1899, 12, 30, DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime.Hour, DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime.Minute, 0);
                                R2PAPI.SetTableFieldAsDate(leaveTable, "ODGODZ", hourFrom);
                                R2PAPI.SetTableFieldAsDate(leaveTable, "DOGODZ", hourTo);
                                R2PAPI.SetTableFieldAsInteger(leaveTable, "IL_GODZ", (int)Math.Floor((hourTo - hourFrom).TotalMinutes));

                            }
                            // R_DNIA takes Item3 of the first leave definition whose Item1 equals
                            // the event name.
                            R2PAPI.SetTableFieldAsInteger(leaveTable, "R_DNIA", R2HRComponentsHelper.HREventDefinitions.Values.Where(ev => ev.Item1 == item.EventName).First().Item3);
                            // Only the date part of the local start time is stored in Od.
                            R2PAPI.SetTableFieldAsDate(leaveTable, "Od", DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime.Date);

                            // Only this setter's result is checked. If it fails, the pending
                            // insert is cancelled so no partial row is left, and the item keeps
                            // Status false.
                            if (!R2PAPI.SetTableFieldAsDate(leaveTable, "Do", DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime.Date))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                R2PAPI.TableCancel(leaveTable);
                                continue;
                            }

                            R2PAPI.SetTableFieldAsInteger(leaveTable, "STATUS", 0);
                            // A failed post also cancels the insert, so the table is not left in
                            // insert mode for the next event.
                            if (!R2PAPI.TablePost(leaveTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                R2PAPI.TableCancel(leaveTable);
                                continue;

                            }

                            // The Guid is built from the new row's X_I, which is read after the
                            // post. DeleteHREventsCollection turns it back into the integer with
                            // Guid2Int to find the row again.
                            item.Guid = R2HRComponentsHelper.Int2Guid(R2PAPI.GetTableFieldAsInteger(leaveTable, "X_I"));

                        }



                        // Absences use the same steps as leave events, but in the NIEOBECNOŚCI
                        // table and without the deputy, EKWIWALENT and hour fields.
                        if (R2HRComponentsHelper.HRAbsenceDefinitions.Values.Where(ev => ev.Item1 == item.EventName).Count() > 0)
                        {
                           
                            // This table is opened again for every absence event, and the handle
                            // is not compared with 0.
                            var absencesTable = R2PAPI.OpenTable("NIEOBECNOŚCI", false);
                            if (!R2PAPI.TableInsert(absencesTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                continue;
                            }

                            // Rodzaj_nieobecnosci takes Item3 of the first absence definition that
                            // matches the event name.
                            R2PAPI.SetTableFieldAsInteger(absencesTable, "Rodzaj_nieobecnosci", R2HRComponentsHelper.HRAbsenceDefinitions.Values.Where(ev => ev.Item1 == item.EventName).First().Item3);
                            R2PAPI.SetTableFieldAsDate(absencesTable, "Od", DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime.Date);

                            // A failed Do setter cancels the insert and leaves Status false.
                            if (!R2PAPI.SetTableFieldAsDate(absencesTable, "Do", DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime.Date))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                R2PAPI.TableCancel(absencesTable);
                                continue;
                            }

                            R2PAPI.SetTableFieldAsInteger(absencesTable, "STATUS", 0);
                            if (!R2PAPI.TablePost(absencesTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                item.Error = lastError.ToString();
                                R2PAPI.TableCancel(absencesTable);
                                continue;

                            }

                            // The absence row's X_I becomes the Guid in the same way as for leave
                            // rows.
                            item.Guid = R2HRComponentsHelper.Int2Guid(R2PAPI.GetTableFieldAsInteger(absencesTable, "X_I"));

                        }

                        // An event whose name matches neither definition set writes nothing, yet
                        // it still reaches this line and ends with Status true.
                        item.Status = true;

                        // When GetLastError returns true, the text it fills is copied into Error,
                        // so an item with Status true can still carry a message.
                        if (R2PAPI.GetLastError(lastError))
                        {
                            item.Error = lastError.ToString();
                        }

                    }
                    catch (Exception ex)
                    {
                        // An exception stores its message and stack trace, and Status stays as it
                        // was when the exception was thrown.
                        item.Error = ex.Message + Environment.NewLine + ex.StackTrace;
                    }
                }

                

                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);

                // Returns the same list object that came in, now with each item's Status, Error
                // and Guid updated.
                return connectionParams.HREventCollection;
            }
            catch (Exception ex)
            {
                // On an outer exception, the items not yet reached keep the Status and Error they
                // came in with.
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    $"Błąd: R2PUpdateDataRepository.SaveHREventsCollection");
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    ex);
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return connectionParams.HREventCollection;

            }
        }

        /// <summary>
        /// Deletes KARTA URLOPOWA rows. The row id is derived from each item's Guid and is looked
        /// up only after the item's employee has been found. Only the leave table is searched, so a
        /// Guid that came from an absence row is not found. Status is reported on the input items,
        /// which are returned.
        /// </summary>
        public List<HREventDelete> DeleteHREventsCollection(R2PHRDeleteEventModel connectionParams)
        {
            try
            {
                // A failed open returns null without closing anything, just as in the save
                // methods.
                bool connectionOpened = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) ?? false;

                if (!connectionOpened)
                {
                    return null;
                }
                StringBuilder lastError = new StringBuilder(16384);

                // The unfiltered employee table lets every item locate its own employee in one
                // handle.
                var employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                if (employeeTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveHREventsCollection [R2PAPI.OpenTable(PRACOWNICY)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return null;
                }

                // The leave table must open, or the whole call returns null after closing the
                // connection.
                var leaveTable = R2PAPI.OpenTable("KARTA URLOPOWA", false);
                if (leaveTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveHREventsCollection [R2PAPI.OpenTable(KARTA URLOPOWA)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return null;
                }

                // A per-item try keeps one failing deletion from stopping the rest of the batch.
                foreach (var item in connectionParams.HREventCollection)
                {
                    try
                    {
                        // Guid2Int reverses the Int2Guid conversion used when the row was saved,
                        // giving the X_I to look up.
                        var r2EventId = R2HRComponentsHelper.Guid2Int(item.Guid);
                        // If the employee is missing, the item is skipped before Status is
                        // touched, so it keeps whatever Status it came in with.
                        if (!R2PAPI.TableLocate(employeeTable, "X_I", item.EmployeeId, false))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: DeleteHREventsCollection [R2PAPI.TableLocate(PracT, X_I, {item.EmployeeId})");
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            continue;
                        }

                        // A leave row that is not found is logged and skipped, and the item's
                        // Status is left unchanged.
                        if (!R2PAPI.TableLocate(leaveTable, "X_I", r2EventId, false))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: DeleteHREventsCollection [R2PAPI.TableLocate(KartaUrlopowaT, X_I, {r2EventId})]");

                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            continue;
                        }
                        // Status is set to false only once both lookups have succeeded, so from
                        // here it reflects the outcome of the delete.
                        item.Status = false;
                        // On a failed delete, the error is logged, TableCancel is called on the
                        // leave table, and the item stays at false.
                        if (!R2PAPI.TableDelete(leaveTable))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: DeleteHREventsCollection [R2PAPI.TableDelete(KartaUrlopowaT) eventId(UUID): {item.Guid} ; eventId(integer): {r2EventId}]");

                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            R2PAPI.TableCancel(leaveTable);
                            continue;

                        }

                        item.Status = true;


                    }
                    catch (Exception ex)
                    {
                        // An exception marks the item as failed and logs it, and the loop
                        // continues with the next item.
                        item.Status = false;
                        CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        "Błąd: DeleteHREventsCollection (1)");
                        CustomLogging.LogMessage(
                            CustomLogging.TracingLevel.ERROR,
                            ex);
                    }
                }

                // Closes the connection after all items have been tried, whatever their individual
                // results.
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);

                return connectionParams.HREventCollection;
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    "Błąd: DeleteHREventsCollection (2)");
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    ex);
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return connectionParams.HREventCollection;
            }
        }

        /// <summary>
        /// Maps a grouped element kind to the name of the R2 table it lives in, opened read-write.
        /// Kinds not listed here throw ArgumentException with the kind's name as the parameter
        /// name. The caller catches that and stops processing.
        /// </summary>
        private int OpenTableForElementZgrupowany(R2HRComponentsHelper.RodzajElementuZgrupowanego rodzajElementuZgrupowanego)
        {
            switch (rodzajElementuZgrupowanego)
            {
                case R2HRComponentsHelper.RodzajElementuZgrupowanego.Adresy:
                    return R2PAPI.OpenTable("ADRESY", false);

                case R2HRComponentsHelper.RodzajElementuZgrupowanego.KontoBankowe:
                    return R2PAPI.OpenTable("RACHUNKI BANKOWE PRACOWNIKÓW", false);

                case R2HRComponentsHelper.RodzajElementuZgrupowanego.Urodzony:
                    return R2PAPI.OpenTable("DANE PERSONALNE", false);

                case R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace:
                    return R2PAPI.OpenTable("UMOWY O PRACĘ", false);

                case R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaZlecenia:
                    return R2PAPI.OpenTable("UMOWY ZLECENIA", false);

                case R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaODzielo:
                    return R2PAPI.OpenTable("UMOWY o DZIEŁO", false);

                default:
                    throw new ArgumentException("Tabela nie została otwarta, nieobsługiwany rodzaj elementu zgrupowanego", rodzajElementuZgrupowanego.ToString());
            }
        }

        /// <summary>
        /// Maps a single personnel field name to its table by exact, case-sensitive match. For
        /// example, "PESEL" opens DANE PERSONALNE and "numer karty RCP" opens PRACOWNICY. Any other
        /// name throws ArgumentException.
        /// </summary>
        private int OpenTableForElementKadrowy(string elementName)
        {
            switch (elementName)
            {
                case "telefon służbowy":
                case "e-mail pracownika":
                    return R2PAPI.OpenTable("AKTUALNE ZATRUDNIENIE", false);

                case "PESEL":
                case "NIP":
                case "drugie imię":
                case "nazwisko rodowe":
                case "płeć":
                    return R2PAPI.OpenTable("DANE PERSONALNE", false);

                case "imię":
                case "nazwisko":
                case "numer ewidencyjny pracownika":
                case "numer karty RCP":
                    return R2PAPI.OpenTable("PRACOWNICY", false);

                case "urząd skarbowy":
                    return R2PAPI.OpenTable("URZĘDY SKARBOWE PRACOWNIKÓW", false);
                default:
                    throw new ArgumentException("Tabela nie została otwarta, nieobsługiwany rodzaj elementu kadrowego", elementName);

            }
        }

        /// <summary>
        /// Returns the field-name prefix for the four address element names. Every other element
        /// gets an empty prefix, so its field names are used unchanged.
        /// </summary>
        private string GetApiPrefix(string nazwaElementuZgrupowanego)
        {
            switch (nazwaElementuZgrupowanego)
            {
                case "Adres zameldowania":
                    return "M";
                case "Adres zamieszkania":
                    return "Z";
                case "Adres do korespondencji":
                    return "K";
                case "Adres PIT":
                    return "P";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Imports monthly schedules into the work card. The HTTP status reports the whole call:
        /// Unauthorized when no connection could be made, BadRequest when a table failed to open,
        /// and InternalServerError on an exception. Per-day results are listed per employee; a
        /// missing employee has none.
        /// </summary>
        public (List<WorkTimeImportResult>, System.Net.HttpStatusCode) SaveWorkTime(R2PUpdateWorkTimeModel connectionParams)
        {
            // Created before the try, so the catch block can return the per-day statuses gathered
            // up to the exception.
            var result = new List<WorkTimeImportResult>();
            try
            {
                bool connectionOpened = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) ?? false;

                if (!connectionOpened)
                {
                    // No connection was opened, so nothing is closed. Callers get a null list and
                    // Unauthorized.
                    return (null, System.Net.HttpStatusCode.Unauthorized);
                }
                StringBuilder lastError = new StringBuilder(16384);

                // The employee table is opened without a filter so each schedule's employee can be
                // located in one handle.
                var employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                if (employeeTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveWorkTime [R2PAPI.OpenTable(PRACOWNICY)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }

                // The work card table must open before any schedule is read. Otherwise the call
                // returns BadRequest after closing the connection.
                var workTimeTable = R2PAPI.OpenTable("KARTA PRACY", false);
                if (workTimeTable == 0)
                {
                    R2PAPI.GetLastError(lastError);
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        $"Błąd: SaveWorkTime [R2PAPI.OpenTable(KARTA PRACY)]");
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.ERROR,
                        lastError.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }


                // Read later for the Kalendarz value when a new monthly card is created.
                var currentEmploymentTable = R2PAPI.OpenTable("AKTUALNE ZATRUDNIENIE", false);
                // Decides whether start and end times are also written to HARMONOGRAM CZASU PRACY,
                // not only to the card days.
                var workingHoursWriting = true;

                // Finds the pattern keys whose Item1 matches each day kind. A name missing from
                // the dictionary gives the default key, 0.
                var patternForNormalDay = R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime.FirstOrDefault(x => x.Value.Item1 == "Dzień pracy").Key;
                var patternForDayOff = R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime.FirstOrDefault(x => x.Value.Item1 == "Dzień wolny").Key;
                var patternForHoliday = R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime.FirstOrDefault(x => x.Value.Item1 == "Święto").Key;

                // Only when both the ECP and RemoteRCP settings are on are hourly rows written.
                // Otherwise the method logs an INFO message and still fills the card days.
                var ecpModuleInitialized = R2PAPI.GetZatrIndParams("ECP");
                var remoteRcpModuleInitialized = R2PAPI.GetZatrIndParams("RemoteRCP");

                if (!(ecpModuleInitialized && remoteRcpModuleInitialized))
                {
                    CustomLogging.LogMessage(
                        CustomLogging.TracingLevel.INFO,
                        $"Program nie korzysta z modułu RCP");

                    workingHoursWriting = false;
                }


                // Flattens each employee's Hours entries into one item per date, paired with the
                // entry that lists it, and groups the items by employee, year and month. For
                // example, two March dates and one April date for one employee give two schedules.
                // The sort keeps each employee's months together, so the loop below locates each
                // employee only once.
                var workSchedule = connectionParams.WorkTimeCollection.SelectMany(u => u.Hours.SelectMany(h => h.Dates, (h, d) => new
                {
                    EmployeeId = u.ForeignId,
                    Date = d,
                    WorkHour = h
                }))
                .GroupBy(x => new { x.EmployeeId, x.Date.Year, x.Date.Month })
                .Select(g => new
                {
                    EmployeeId = g.Key.EmployeeId,
                    Year = g.Key.Year,
                    Month = g.Key.Month,
                    WorkDays = g.Select(x => new
                    {
                        x.Date,
                        x.WorkHour.IsHoliday,
                        x.WorkHour.StartTime,
                        x.WorkHour.EndTime
                    }).ToList()
                })
                .OrderBy(g => g.EmployeeId)
                .ThenBy(g => g.Year)
                .ThenBy(g => g.Month)
                .ToList();


                // Holds the employee last located in the employee table. The value 0 forces a new
                // lookup for the next schedule.
                int currentEmployeeId = 0;
                foreach (var schedule in workSchedule)
                {
                    // One result object per employee collects the day statuses of all that
                    // employee's months.
                    var workTimeImportResult = result.FirstOrDefault(r => r.ForeignId == schedule.EmployeeId);

                    if (workTimeImportResult == null)
                    {
                        workTimeImportResult = new WorkTimeImportResult { ForeignId = schedule.EmployeeId };
                        result.Add(workTimeImportResult);

                    }
                    // The employee table is located again only when the employee changes, because
                    // the sort keeps an employee's months in a row.
                    if (currentEmployeeId != schedule.EmployeeId)
                    {
                        currentEmployeeId = schedule.EmployeeId;
                        if (!R2PAPI.TableLocate(employeeTable, "X_I", schedule.EmployeeId, false))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: SaveWorkTime [R2PAPI.TableLocate(PRACOWNICY => Nazwisko;Imie)]");
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            // An unknown employee's days are skipped and get no statuses; the
                            // next month of the same employee is located again.
                            currentEmployeeId = 0;
                            continue;
                        }
                    }

                    int year = schedule.Year;
                    int month = schedule.Month;

                    // Looks up the card by the compound key ROK;MIESIAC, passing the values as one
                    // semicolon-joined string. If no card exists for that month, a new one is
                    // inserted for the year and month, with the calendar taken from the current
                    // employment.
                    if (!R2PAPI.TableLocate(workTimeTable, "ROK;MIESIAC", $"{year};{month}", false))
                    {
                        R2PAPI.TableInsert(workTimeTable);
                        R2PAPI.SetTableFieldAsInteger(workTimeTable, "ROK", year);
                        R2PAPI.SetTableFieldAsInteger(workTimeTable, "MIESIAC", month);
                        // The error buffer is reused here to receive the Kalendarz text, which is
                        // then passed on to GetCalendarForKartaPracy.
                        R2PAPI.GetTableFieldAsString(currentEmploymentTable, "Kalendarz", lastError);
                        R2PAPI.GetCalendarForKartaPracy(lastError.ToString(), year, month);
                        R2PAPI.TablePost(workTimeTable);
                    }

                    // GetKartaPracy is called for the month before the SetKPDay calls in the day
                    // loop below.
                    R2PAPI.GetKartaPracy(year, month, IntPtr.Zero);

                    // The card's X_I links each HARMONOGRAM row to this card through X_I_KARTY.
                    int employeeWorkTimeId = R2PAPI.GetTableFieldAsInteger(workTimeTable, "X_I");

                    // Days are written in date order. Each day edits and posts the card on its
                    // own.
                    foreach (var day in schedule.WorkDays.OrderBy(d => d.Date))
                    {
                        // Each day starts as a success. Any failed step below sets Status to
                        // false.
                        WorkTimeImportStatus daySchedule = new WorkTimeImportStatus
                        {
                            Date = day.Date,
                            Status = true
                        };

                        // If the card cannot be edited, the day is skipped without adding a
                        // status, so that date is missing from Statuses.
                        if (!R2PAPI.TableEdit(workTimeTable))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: SaveWorkTime [R2PAPI.TableEdit(KARTA PRACY)]");
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            continue;
                        }

                        // A holiday takes precedence. With both times missing the day is a day
                        // off, and otherwise it is a normal day. A day with only one time given
                        // stays a normal day with length 0.
                        int dayPattern = patternForNormalDay;
                        int dayLength = 0;

                        if (day.IsHoliday)
                        {
                            dayPattern = patternForHoliday;
                        }
                        else if (day.StartTime == null && day.EndTime == null)
                        {
                            dayPattern = patternForDayOff;
                        }

                        if (day.StartTime != null && day.EndTime != null)
                        {
                            // Hours are rounded up to whole hours. For example, 08:00 to 16:20
                            // gives 8.33, then 9, which is stored as 540 minutes; a shift past
                            // midnight counts to the next day. A missing time gives 0.
                            dayLength = (int)Math.Ceiling(((((TimeSpan)day.EndTime) - ((TimeSpan)day.StartTime)).TotalHours + 24) % 24);
                        }

                        // The card is addressed by the day of the month, so it has to be the card
                        // of that date's month, located above. The second call writes the whole
                        // hours times 60.
                        R2PAPI.SetKPDay(0, day.Date.Day, 1, dayPattern);
                        R2PAPI.SetKPDay(0, day.Date.Day, 3, dayLength * 60);

                        // Hourly rows are written only when the settings allow it and both times
                        // are present.
                        if (workingHoursWriting && day.StartTime != null && day.EndTime != null)
                        {
                            // The schedule table is opened again for every day that has times.
                            var workHoursTable = R2PAPI.OpenTable("HARMONOGRAM CZASU PRACY", false);
                            if (workHoursTable == 0)
                            {
                                R2PAPI.GetLastError(lastError);
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    $"Błąd: SaveWorkTime [R2PAPI.OpenTable(HARMONOGRAM CZASU PRACY)]");
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    lastError.ToString());
                                // The day's card edit is still posted, and the day reports failure.
                                R2PAPI.TablePost(workTimeTable);
                                daySchedule.Status = false;
                                workTimeImportResult.Statuses.Add(daySchedule);
                                continue;
                            }

                            // If the edit fails and GetLastError leaves no text, a new row is
                            // inserted and tied to the card and the day. If there is error text,
                            // neither branch runs, and the field writes and post below still go
                            // ahead.
                            if (!R2PAPI.TableEdit(workHoursTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                if (lastError.ToString() == "")
                                {
                                    if (!R2PAPI.TableInsert(workHoursTable))
                                    {
                                        R2PAPI.GetLastError(lastError);
                                        CustomLogging.LogMessage(
                                            CustomLogging.TracingLevel.ERROR,
                                            $"Błąd: SaveWorkTime [R2PAPI.TableInsert(HARMONOGRAM CZASU PRACY)]");
                                        CustomLogging.LogMessage(
                                            CustomLogging.TracingLevel.ERROR,
                                            lastError.ToString());
                                        daySchedule.Status = false;
                                    }
                                    else
                                    {
                                        R2PAPI.SetTableFieldAsInteger(workHoursTable, "X_I_KARTY", employeeWorkTimeId);
                                        R2PAPI.SetTableFieldAsInteger(workHoursTable, "DZIEN", day.Date.Day);
                                    }
                                }

                            }

                            // Start and end are stored as the day's date plus the time of day. An
                            // end earlier than the start stays on the same date, unlike the day
                            // length above, which counts into the next day.
                            R2PAPI.SetTableFieldAsDate(workHoursTable, "GWE", day.Date.Add((TimeSpan)day.StartTime));
                            R2PAPI.SetTableFieldAsDate(workHoursTable, "GWY", day.Date.Add((TimeSpan)day.EndTime));


                            // A failed schedule post only marks the day as failed. The card is
                            // still posted below.
                            if (!R2PAPI.TablePost(workHoursTable))
                            {
                                R2PAPI.GetLastError(lastError);
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    $"Błąd: SaveWorkTime [R2PAPI.TablePost(HARMONOGRAM CZASU PRACY)]");
                                CustomLogging.LogMessage(
                                    CustomLogging.TracingLevel.ERROR,
                                    lastError.ToString());
                                daySchedule.Status = false;
                            }

                        }

                        // The card is posted once per day, saving that day's pattern and length.
                        if (!R2PAPI.TablePost(workTimeTable))
                        {
                            R2PAPI.GetLastError(lastError);
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                $"Błąd: SaveWorkTime [R2PAPI.TablePost(KARTA PRACY)]");
                            CustomLogging.LogMessage(
                                CustomLogging.TracingLevel.ERROR,
                                lastError.ToString());
                            daySchedule.Status = false;
                        }

                        // Every day that got past the card edit adds exactly one status, whether
                        // it succeeded or failed.
                        workTimeImportResult.Statuses.Add(daySchedule);
                    }
                }

                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);

                // OK means the call ran to the end. Individual days can still have Status false in
                // the results.
                return (result, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    $"Błąd: SaveWorkTime (exception)");
                CustomLogging.LogMessage(
                    CustomLogging.TracingLevel.ERROR,
                    ex);
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                // On an exception the statuses collected so far are returned with
                // InternalServerError, after the connection is closed.
                return (result, System.Net.HttpStatusCode.InternalServerError);
            }

        }
    }
}
