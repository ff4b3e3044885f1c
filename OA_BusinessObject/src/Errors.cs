/*
 * Keeps a journal of errors and warnings in the ErrorDataTable of the DataBase object passed to
 * each method, so all state lives there and this class only holds a helper for searching. ErrorAdd
 * appends one row per call, and the other methods count, search, delete, copy or read single
 * columns of those rows. The readers take a RowIndex where 0 selects the newest row and n the n-th
 * row. When the index is out of range or the table is empty, they return "", -1 or
 * ErrorType_Notdetermined.
 */
using System;
using System.Linq;
using System.Data;
using GalmeBex;


namespace OA_BusinessObject
{
    [System.Runtime.InteropServices.ComVisible(true)]

    // Klassen um mit Fehlern umgehen zu ko?nnen
    public class Errors
    {
        /// <summary>
        /// Helper used only by IsError to search the ErrorType column.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
       
        /// <summary>
        /// CreateErrorDataset is called before the IgnoreError check, so it runs even when the
        /// error is then dropped.
        /// </summary>
        public void ErrorAdd(DataBase ActiveDatabase, int ErrorNumber, string Description, string Comment,
            string Command, ErrorTypeENUM ErrorType, string Source, string Class, string EntryPoint,
            string ResourceDLL_ForTranslation = "")
        {
            // Falls noch kein Fehlerjournal vorhanden ist
            // Wird nachhinein erzeugt
            ActiveDatabase.CreateErrorDataset();


            // Falls Fehler nicht geschrieben werden soll
            if (ActiveDatabase.IgnoreError)
            {
                // An ignored error adds no row, so ErrorsCount, IsError and the readers never see
                // it.
                return;
            }

            // A description is looked up by number only for numbers of 51000 or above that come
            // with an empty description. For example, 51005 with "" is looked up, 51005 with "Disk
            // full" is stored as given, and 42 with "" is stored with an empty description.
            if ((ErrorNumber < 51000) || (Description != ""))
            {
                // Rows.Add fills columns by position, so this array order must match the table's
                // column order.
                ActiveDatabase.ErrorDataTable.Rows.Add(new object[] { ErrorNumber, Description, Comment, Command, ErrorType,
                                                                    Source, Class, EntryPoint, ResourceDLL_ForTranslation});
            }   


        else
            {
                // Fehlerbeschreibung anhand von Fehlernummer ermitteln
                ErrorDescriptions MyErrorDescriptions = new ErrorDescriptions();


                // An Errortable
                ActiveDatabase.ErrorDataTable.Rows.Add(new object[] { ErrorNumber, MyErrorDescriptions.GetErrorDescription(ErrorNumber), Comment, Command, ErrorType,
                                                                    Source, Class, EntryPoint, ResourceDLL_ForTranslation});
            }
        
        }

        // Fehlerjournal
        public DataTable GetDatatableErrors(DataBase ActiveDatabase)
        {
            // The copy carries schema and rows, so callers can change it without touching the
            // journal; the copy's name is then cleared.
            DataTable ReturnErrorTable = ActiveDatabase.ErrorDataTable.Copy();
            ReturnErrorTable.TableName = null;
            return ReturnErrorTable;
        }
      

        // Kontrolle um wie viele Fehler es sich insgesamt handelt
        public int ErrorsCount(DataBase ActiveDatabase)
        {
            // Counts every row regardless of its ErrorType, so warnings are included.
            return ActiveDatabase.ErrorDataTable.Rows.Count;
        }

        // Kontrolle ob unter den Fehlern einer ist welcher eine Fehlermeldung ist.
        public bool IsError(DataBase ActiveDatabase)
        {
           // Asks the helper for a row whose ErrorType matches "1". Any result above -1 counts as
           // found, so one such row is enough to return true.
           int ReturnInt = MyDORVOTRO_Tools.FindInDataTable(ActiveDatabase.ErrorDataTable, "ErrorType", "1", 0, false);
           if (ReturnInt > -1)
                return true;
            else
                return false;
            
        }

        // Einzelne zeiele aus Liste Loeschen
        public void ErrorClear(DataBase ActiveDatabase, int ErrorNumber = 0)
        {
            // The default 0 empties the whole journal; any other number deletes only the rows
            // carrying that number.
            if (ErrorNumber != 0)
            {
                string FilterStatement = "[ErrorNumber]=" + ErrorNumber.ToString();
                // The filter is built from an int, so it is always a plain numeric comparison.
                System.Data.DataRow[] Errorfind = ActiveDatabase.ErrorDataTable.Select(FilterStatement);
                // Select returns a separate array, so deleting its rows one by one does not shift
                // the entries the loop still has to visit.
                for (var i = Errorfind.Length - 1; i >= 0; i--)
                {
                    Errorfind[i].Delete();
                }//for
            }
            else
            {
                // Clear removes the rows but keeps the columns, so later ErrorAdd calls still fit
                // the table.
                ActiveDatabase.ErrorDataTable.Clear();
            }

        }//void


        // Ruekgabe einzelner Werte von Column in Table [Error]
        public int ErrorNumber(DataBase ActiveDatabase, int RowIndex = 0)
        {
            // RowIndex is 1-based: 0 means the most recently added row, 1 the first row, and an
            // out-of-range index returns -1. The last row is reachable through 0 and through an
            // index equal to the row count.
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    // The stored value is turned into text and parsed back, so a value that is not
                    // an integer would throw here.
                    return int.Parse(ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString());
                }
                else
                {
                    // With 3 rows, RowIndex 1 reads Rows[0], RowIndex 3 reads Rows[2] (the same
                    // row as 0), and RowIndex 4 returns -1.
                    return int.Parse(ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["ErrorNumber"].ToString());
                }
            }
            else
            { return -1; }
        }

        /// <summary>
        /// Uses the same RowIndex rule as ErrorNumber and gives "" for an empty journal or an index
        /// out of range.
        /// </summary>
        public string ErrorDescription(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["Description"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["Description"].ToString();
                }
            }
            else
            { return ""; }
        }

        /// <summary>
        /// Same RowIndex rule; returns the Comment column as text, or "" when out of range.
        /// </summary>
        public string ErrorComment(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["Comment"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["Comment"].ToString();
                }
            }
            else
            { return ""; }
        }


        /// <summary>
        /// Same RowIndex rule; the stored ErrorType is converted back into the enum.
        /// </summary>
        public ErrorTypeENUM ErrorType(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    // Enum.Parse accepts both the enum name and its numeric text, so either stored
                    // form converts back; text that is neither throws.
                    ErrorTypeENUM resultError = (ErrorTypeENUM)System.Enum.Parse(typeof(ErrorTypeENUM), ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["ErrorType"].ToString());
                    return resultError;
                }
                else
                {
                    ErrorTypeENUM resultError = (ErrorTypeENUM)System.Enum.Parse(typeof(ErrorTypeENUM), ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["ErrorType"].ToString());
                    return resultError;
                }
            }
            else
            {
                // Returned both for an empty journal and for a bad index, so it cannot tell those
                // cases apart.
                return ErrorTypeENUM.ErrorType_Notdetermined;
            }
        }

        /// <summary>
        /// Same RowIndex rule for the Source column.
        /// </summary>
        public string ErrorSource(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["Source"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["Source"].ToString();
                }
            }
            else
            { return ""; }
        }

        /// <summary>
        /// Same RowIndex rule for the Class column.
        /// </summary>
        public string ErrorClass(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["Class"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["Class"].ToString();
                }
            }
            else
            { return ""; }
        }

        /// <summary>
        /// Same RowIndex rule for the EntryPoint column.
        /// </summary>
        public string ErrorEntryPoint(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["EntryPoint"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["EntryPoint"].ToString();
                }
            }
            else
            { return ""; }
        }


        /// <summary>
        /// Same RowIndex rule for the ResourceDLL_ForTranslation column, which ErrorAdd fills with
        /// "" when the caller passes nothing.
        /// </summary>
        public string ResourceDLL_ForTranslation(DataBase ActiveDatabase, int RowIndex = 0)
        {
            if ((RowIndex >= 0) && (RowIndex <= ActiveDatabase.ErrorDataTable.Rows.Count) && (ActiveDatabase.ErrorDataTable.Rows.Count > 0))
            {
                if (RowIndex == 0)
                {
                    return ActiveDatabase.ErrorDataTable.Rows[ActiveDatabase.ErrorDataTable.Rows.Count - 1]["ResourceDLL_ForTranslation"].ToString();
                }
                else
                {
                    return ActiveDatabase.ErrorDataTable.Rows[RowIndex - 1]["ResourceDLL_ForTranslation"].ToString();
                }
            }
            else
            { return ""; }
        }



        /// <summary>
        /// Is the error number given?
        /// </summary>
        /// <param name="ErrorNumber"></param>
        /// <returns></returns>
        public int Error_IsErrorNumberExists(DataBase ActiveDatabase, int ErrorNumber)
        {
            
            // Scans from the oldest row and compares text forms of the numbers, so the first match
            // wins when a number appears more than once.
            for (var i = 0; i < ActiveDatabase.ErrorDataTable.Rows.Count; i++)
            {
                if (ActiveDatabase.ErrorDataTable.Rows[i]["ErrorNumber"].ToString() == ErrorNumber.ToString())
                {
                   // Returns a 1-based position so the result can be passed straight to the
                   // readers as RowIndex; a match at Rows[0] gives 1.
                   return i + 1;
                }
            }
            // 0 means not found, but 0 passed as RowIndex would read the newest row, so callers
            // must check for 0 first.
            return 0;
        }

    }//class
}//namespace
