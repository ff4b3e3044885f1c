/*
 * Loads, edits, validates and saves one item record from OA_Items together with its related stock
 * units, and also reads filtered item lists and unit conversion rates. A lookup entry point first
 * assigns ActiveDatabase and the key. GetProperties then fills seven parallel query descriptions,
 * reads them into WorkingDataTable and copies the item row into the properties. Callers change
 * properties and the editable unit grid ItemUnitsView. Update then writes the properties back into
 * DataTable_, checks the rules, copies the grid into ItemUnitsDataTable and saves everything in
 * one transaction. Many property setters run lookup queries to keep an ID and its display name in
 * step, so ActiveDatabase must be set before any of them is used.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

using GalmeBex;

namespace OA_BusinessObject 
{
    /// <summary>Provides facilities for managing items and their related stock units.</summary>
    [ComVisible(true)]
    public class Item
    {
        #region Public methods
        /// <summary>
        /// Filling data into the public property <see ns="OA_BusinessObject" cref="ListDataSet">DataSet</see> of the class.
        /// <br />Returns DataTable of type <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="pActiveDataBase">
        /// A DataBase type reference to an already filled object. Typically it contains data from the DORVOTRO_Accounting.ini file.
        /// </param>
        /// <param name="SELECT_TOP_RecordsCount">
        /// Number of records to select.
        ///	<br />If the valueis null or zero this parameter has no effect.
        /// <br />Optional, <i>default value: 0</i>.
        /// </param>
        /// <param name="Filter_String">
        /// Provides data filtering. If an empty string or null value, than all data records returns.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        /// <param name="SORT_String">
        /// Provides data sorting.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        public DataTable GetDataTable(
            DataBase pActiveDataBase,
            int SELECT_TOP_RecordsCount = 0,
            string Filter_String = "",
            string SORT_String = ""
        )
        {
            // Starts from an empty table. ListFillData replaces this reference through its ref
            // parameter, so the caller receives whatever table the list read left behind, which is
            // a table with columns and no rows when the read failed.
            DataTable ListDataTable = new DataTable();

            // No related stock-unit data is requested, so only the item view is read. The boolean
            // result is discarded here, so a failed read and an empty list look the same to
            // callers of this wrapper.
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ListDataTable;
        }
        /// <summary>
        /// Filling data into the public property <see ns="OA_BusinessObject" cref="ListDataSet">DataSet</see> of the class.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// </summary>
        /// <param name="pActiveDataBase">
        /// A DataBase type reference to an already filled object. Typically it contains data from the DORVOTRO_Accounting.ini file.
        /// </param>
        /// <param name="ListDataTable">
        /// A DataTable pointer to a <see cref="System.Data.DataTable">DataSet</see> to be filled with the data.
        /// </param>
        /// <param name="SELECT_TOP_RecordsCount">
        /// Number of records to select.
        ///	<br />If the valueis null or zero this parameter has no effect.
        /// <br />Optional, <i>default value: 0</i>.
        /// </param>
        /// <param name="Filter_String">
        /// Provides data filtering. If an empty string or null value, than all data records returns.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        /// <param name="SORT_String">
        /// Provides data sorting.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        /// <param name="GetRelatedTableInfo">
        /// Set this parameter to <i>false</i> if you do not want get the data associated with the <i>ViewOA_ItemStockUnits</i>.
        ///	<br />Optional, <i>default value: false</i>.
        /// </param>
        public bool ListFillData(DataBase pActiveDataBase,
                                 ref DataTable ListDataTable,
                                 int SELECT_TOP_RecordsCount = 0,
                                 string Filter_String = "",
                                 string SORT_String = "",
                                 bool GetRelatedTableInfo = false
        )
        {
            // ActiveDatabase is stored on the instance because ListRefresh reads it later without
            // taking it as a parameter; a refresh must therefore follow a ListFillData call on the
            // same instance.
            ActiveDatabase = pActiveDataBase;
            // The query descriptions and the result tables are parallel arrays of equal length.
            // Index 0 is always the item view; index 1 exists only when related data is wanted.
            // ListRefresh and fillAdditionalFields touch index 1 only under the same flag, so both
            // calls must agree on it.
            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
                WorkingDataTableForList = new DataTable[2];
            }
            else
            {
                MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
                WorkingDataTableForList = new DataTable[1];
            }
                
            //Параметры первого( ) запроса
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // This filter is replaced in ListRefresh by the permission-filtered version, so
            // Filter_String reaches the query only after passing through GetViewPermission.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            // Zero means no TOP limit, so the whole filtered view is read.
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;


            if (GetRelatedTableInfo)
            {
                //Параметры второго( ) запроса
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ItemStockUnits";
                // The second query reads stock-unit rows keyed by their own ID field, one row per
                // related unit of an item.
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ItemStockUnitsID";
                // The related view is marked not for update, so it is only read for display and is
                // never written back by the library.
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            // The actual read is done by ListRefresh, which callers can also invoke alone to
            // reapply a new filter or sort to the query descriptions prepared here.
            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }

        /// <summary>
        /// Refresh data in the public property <see ns="OA_BusinessObject" cref="ListDataSet">DataSet</see> of the class.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// <note type="implementnotes">This method uses <see cref="BusinessObject.Item.ListFillData">ListFillData</see> method
        /// to refresh data, which improves the performance when refreshing data after updates.</note>
        /// </summary>
        /// <param name="ListDataTable">
        /// A DataTable pointer to a <see cref="System.Data.DataTable">DataSet</see> to be filled with the data.
        /// </param>
        /// <param name="Filter_String">
        /// Provides data filtering. If an empty string or null value, than all data records returns.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        /// <param name="SORT_String">
        /// Provides data sorting.
        ///	<br />Optional, <i>default value: ""</i>.
        /// </param>
        /// <param name="GetRelatedTableInfo">
        /// Set this parameter to <i>false</i> if you do not want get the data associated with the <i>ViewOA_ItemStockUnits</i>.
        ///	<br />Optional, <i>default value: false</i>.
        /// </param>
        public bool ListRefresh(
            ref System.Data.DataTable ListDataTable,
            string Filter_String,
            string SORT_String, 
            bool GetRelatedTableInfo = false 
        )
        {
            // Precondition: MySaveDataToDatabaseForList and ActiveDatabase were prepared by
            // ListFillData. On a fresh instance the array is null and this first line fails.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;
            // When the user may not read the table, the condition 1=2 can never be true. The read
            // still runs and returns the column layout with zero rows, so the caller gets a usable
            // empty list instead of a failure.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String =  "1=2";//Невозможно прочитать данные
            }
            else
            {
                // The caller's filter is combined with the row restrictions for the view. The
                // result replaces the filter stored by ListFillData, so every refresh reapplies
                // the permissions.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            // GetRelatedTableInfo must match the value used in ListFillData. If it is true here
            // but was false there, index 1 of the arrays does not exist.
            if (GetRelatedTableInfo)
            {
                // On the compact edition the view's SQL text is read from OA_Views.ViewDeclaration
                // and inlined as a derived table named after the view. The server branch below
                // refers to the view by name instead.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    //Создадим условия выборки данных из родительской таблицы
                    string SQLCeCommandString = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    // Example: with ViewName ViewOA_Items, the condition becomes WHERE OA_ItemsID
                    // IN (SELECT OA_ItemsID FROM (<view declaration>) AS ViewOA_Items <filter from
                    // GlueWHERE>). Only units of items visible in the main list are read, and the
                    // same permission filter applies to both queries.
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " +
                        IDFieldName + " IN (SELECT " +
                        IDFieldName + " FROM (" +
                        SQLCeCommandString + ") AS " +
                        ViewName + " " +
                        MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                else
                {
                    //Создадим условия выборки данных из родительской таблицы
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " +
                                                         IDFieldName + " IN (SELECT " +
                                                         IDFieldName + " FROM " +
                                                         ViewName + " " +
                                                         MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
             
                // Sorting the unit rows by item ID keeps each item's units together in the second
                // table.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);
            }

            // The -1 action code marks a plain read. Both adapter fields are passed by reference,
            // so the library may replace the instance's adapters during this call.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                        MySaveDataToDatabaseForList, 
                                        WorkingDataTableForList, 
                                        ActiveDatabase.DBCeConnection,
                                        ref DBCeSqlCeDataAdapter,
                                        ActiveDatabase.oCeTrans, 
                                        ActiveDatabase.DBConnection,
                                        ref DBSqlDataAdapter,
                                        ActiveDatabase.oTrans,
                                        ActiveDatabase.CommandTimeout))
            {
                // The failure is recorded on the shared DataBase object with the library's error
                // number, description and failing command, plus this assembly, class and method
                // names.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                            "Can not get data!",
                                            MyDORVOTRO_Tools.ErrorDescription,
                                            MyDORVOTRO_Tools.ErrorCommand,
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            this.GetType().Name,
                                            "ListRefresh",
                                            "DORVOTRO_Accounting");

          //получим пустую структуру данных
          MySaveDataToDatabaseForList[0].WHERE_String = "1=2"; 
          // The fallback read uses a condition that is never true and no sort, so it yields only
          // the column layout.
          MySaveDataToDatabaseForList[0].ORDERBY_String = ""; 
          // The result of this second read is not checked. The method returns false below whatever
          // it produced.
          MyDORVOTRO_Tools.ReadDataFromDatabase(-1, 
                                      MySaveDataToDatabaseForList, 
                                      WorkingDataTableForList, 
                                      ActiveDatabase.DBCeConnection,
                                      ref DBCeSqlCeDataAdapter,
                                      ActiveDatabase.oCeTrans, 
                                      ActiveDatabase.DBConnection,
                                      ref DBSqlDataAdapter,
                                      ActiveDatabase.oTrans,
                                      ActiveDatabase.CommandTimeout);
          
            // Whatever the fallback left at index 0 becomes the caller's table before the method
            // reports failure.
            try
            {
                ListDataTable = WorkingDataTableForList[0];//список только первая таблица 
            }
            catch
            {
            }

                // False is returned even though ListDataTable may now hold an empty table with
                // columns. Callers must use the return value, not the row count, to tell a failed
                // read from an empty list.
                return false;//на случай ошибки выборки данных

            }
            // Only the item table goes back to the caller. The units table at index 1 can be
            // reached only through ListDataSet.
            ListDataTable = WorkingDataTableForList[0];//список только первая таблица 
            //Заполнение ListDataSet.Item если GetRelatedTableInfo
            if (GetRelatedTableInfo)
            {
              // ListDataSet is rebuilt on every refresh that asks for related data. It keeps its
              // previous contents when related data is not requested.
              fillAdditionalFields(ref ListDataTable);
            }
            return true;
        }
        /// <summary>
        /// Fills <see ns="OA_BusinessObject" cref="ListDataSet">ListDataSet</see> with the item list and its related stock units.
        /// </summary>
        private void fillAdditionalFields(ref System.Data.DataTable ListDataTable)
        {
            // A new DataSet is created each time, so tables from an earlier refresh are not
            // carried over.
            ListDataSet = new System.Data.DataSet();
            // The result tables are renamed so ListDataSet's tables can be addressed as "Item" and
            // "ItemStockUnits". The renaming also affects WorkingDataTableForList[0], which is the
            // table just handed to the caller.
            WorkingDataTableForList[0].TableName = "Item";
            WorkingDataTableForList[1].TableName = "ItemStockUnits";
            // Copies are added because a DataTable can belong to only one DataSet at a time. This
            // keeps the caller's list table independent of ListDataSet.
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }
        /// <summary>
        /// Synchronization one record in data table for list.
        /// </summary>
        public void ListSynchronizeOneRecord(
            DataBase ActiveDatabase,
            DataTable ListDataTable,
            string ViewName,
            string ID_FieldName,
            int ID_Values
        )
        {
            // Refreshes one row of the given list table for the record whose key is ID_Values. It
            // uses the connections, transactions and timeout of the DataBase passed in rather than
            // the instance's ActiveDatabase.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(
                ListDataTable,
                ViewName,
                IDFieldName,
                ID_Values, 
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.DBConnection, 
                ActiveDatabase.oCeTrans,
                ActiveDatabase.oTrans, 
                ActiveDatabase.CommandTimeout );
        }
        /// <summary>
        /// Retrieving data from a database by predetermined <see cref="OA_BusinessObject.Item"/> reference key
        /// (<see cref="BusinessObject.Item.InventoryNumber">Item.InventoryNumber</see>).
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// <note>
        /// For more details about error processing see
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorNumber">DORVOTRO_Tools.ErrorNumber</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorDescription">DORVOTRO_Tools.ErrorDescription</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorCommand">DORVOTRO_Tools.ErrorCommand</see> properties.
        /// <br />
        /// </note>
        /// </summary>
        /// <remarks>
	    /// Description of the parameter values that control access rights to the data field, for more details see <see cref="ActiveDatabase.GetViewPermission">GetViewPermission</see>.
	    /// </remarks>
        /// <param name="pInventoryNumber">
        /// Similar to <see cref="BusinessObject.Item.InventoryNumber">Item.InventoryNumber</see> property but without access
        /// restriction on changing 
        /// <see cref="BusinessObject.Item.InventoryNumber">Item.InventoryNumber</see> value.
        /// </param>
        #region Parameters pActiveDataBase
        /// <param name="pActiveDataBase">
        /// A DataBase type reference to an already filled object. Typically it contains data from the DORVOTRO_Kassa.ini file.
        /// </param>
        #endregion
        public bool GetByInventoryNumber(string pInventoryNumber, DataBase pActiveDataBase)
        {
            // Must be set before GetProperties: with the inventory flag, ClearPublicVariables
            // keeps this value while blanking Code, and the ID is then looked up by it.
            InventoryNumber = pInventoryNumber;
            ActiveDatabase = pActiveDataBase;
            // The third argument selects lookup by inventory number. Passing Update as the action
            // makes GetProperties copy the found row into the properties.
            return GetProperties(ActionTypeENUM.ActionType_Update, false, true);
        }
        /// <summary>
        /// Retrieving data from a database by predetermined <see cref="OA_BusinessObject.Item"/> reference key
        /// (<see cref="BusinessObject.Item.Code">Item.Code</see>).
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// <note>
        /// For more details about error processing see
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorNumber">DORVOTRO_Tools.ErrorNumber</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorDescription">DORVOTRO_Tools.ErrorDescription</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorCommand">DORVOTRO_Tools.ErrorCommand</see> properties.
        /// <br />
        /// </note>
        /// </summary>
        /// <remarks>
	    /// Description of the parameter values that control access rights to the data field, for more details see <see cref="ActiveDatabase.GetViewPermission">GetViewPermission</see>.
	    /// </remarks>
        /// <param name="pCode">
        /// Similar to <see cref="BusinessObject.Item.Code">Item.Code</see> property but without access
        /// restriction on changing 
        /// <see cref="BusinessObject.Item.Code">Item.Code</see> value.
        /// </param>
        #region Parameters pActiveDataBase
        /// <param name="pActiveDataBase">
        /// A DataBase type reference to an already filled object. Typically it contains data from the DORVOTRO_Kassa.ini file.
        /// </param>
        #endregion
        public bool GetByCode(string pCode, DataBase pActiveDataBase)
        {
            // ClearPublicVariables keeps Code and GetProperties looks the ID up by it. A code of
            // 12 or more characters that has no exact match is retried with its first 7
            // characters.
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            // Passing false selects the key lookup instead of the ID path. With the Update action,
            // the found row is parsed into the properties.
            return GetProperties(ActionTypeENUM.ActionType_Update, false);
        }
        /// <summary>
        /// Retrieving <see cref="OA_BusinessObject.Item"/> data from a database by column reference key.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// <note>
        /// For more details about error processing see
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorNumber">DORVOTRO_Tools.ErrorNumber</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorDescription">DORVOTRO_Tools.ErrorDescription</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorCommand">DORVOTRO_Tools.ErrorCommand</see> properties.
        /// <br />
        /// </note>
        /// </summary>
        /// <remarks>
	    /// Description of the parameter values that control access rights to the data field, for more details see <see cref="ActiveDatabase.GetViewPermission">GetViewPermission</see>.
	    /// </remarks>
        /// <param name="pID">
        /// OA_ItemsID for reading values.
        /// </param>
        #region Parameters pActiveDataBase
        /// <param name="pActiveDataBase">
        /// A DataBase type reference to an already filled object. Typically it contains data from the DORVOTRO_Kassa.ini file.
        /// </param>
        #endregion
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            // ActiveDatabase is assigned before GetProperties because ClearPublicVariables already
            // runs a currency query through the OA_CurrenciesID setter.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // True selects the ID path: Code and InventoryNumber are blanked and then reloaded
            // from the row that is read.
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Retrieving OA_Items.OA_ItemsID and removing the weight code of products weighed at the checkout register.
        /// 
        /// </summary>
        /// <param name="Code">
        ///  the weight code of products weighed at the checkout register.
        /// </param>
        /// <param name="Weight">
        /// Extract_weight_from_code
        /// </param>
        #region Parameters  pActiveDataBase
        /// <param name="pActiveDataBase">
        /// Database connection properties
        /// </param>
        #endregion
        public string GetIDAndWeightByCode(string Code, ref double Weight, DataBase pActiveDataBase)
        {
            // The first 7 characters of the trimmed code identify the item, and the next 5 hold
            // the weight.
            DataTable WorkingTable1 = new DataTable();
            // Codes shorter than 12 characters cannot contain the 5-digit weight part read below,
            // so they skip the lookup and return "".
            if (Code.Length >= 12)
            {
                //Если будет найден код со статусом CodeContainsWeight = true;
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_ItemsID],[CodeContainsWeight] " +
                                     "FROM [OA_Items] " +
                                     "WHERE [Code]=N'" +
                                     Code.Trim().Substring(0, 7).Replace("'", "''") + "'",
                                     WorkingTable1,
                                     pActiveDataBase.DBCeConnection,
                                     pActiveDataBase.DBConnection,
                                     pActiveDataBase.CommandTimeout, pActiveDataBase.oCeTrans, pActiveDataBase.oTrans);
                // Only an item flagged CodeContainsWeight qualifies. An ordinary item whose code
                // equals the 7-character prefix gives "".
                if (WorkingTable1.Rows.Count != 0 &&
                    MyDORVOTRO_Tools.GetBooleanValue(WorkingTable1.Rows[0]["CodeContainsWeight"].ToString()) == true)
                {
                    // If parsing the weight throws, the exception is swallowed, Weight keeps the
                    // value the caller passed in, and the ID is still returned below.
                    try
                    {
                        // Worked example: for the code 2000123012345 the item prefix is 2000123,
                        // characters 7 and 8 give 01, and characters 9 to 11 give 234. So w1 = 1
                        // and w2 = 234.
                        Double w1 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Code.Trim().Substring(7, 2), 8), 0);
                        Double w2 = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Code.Trim().Substring(9, 3), 8), 0);
                        // Continuing the example, Weight = 1 + 234 / 1000 = 1.234. Any character
                        // after the twelfth is not read.
                        Weight = w1 + (w2 / 1000);//вес в килограммах
                    }
                    catch
                    {

                    }
                    // The item ID is returned as text.
                    return WorkingTable1.Rows[0]["OA_ItemsID"].ToString();
                }
            }
            // An empty string means no weighted item matched, including the case of a code shorter
            // than 12 characters.
            return "";
        }

        /// <summary>
        /// Analog for GetValueByID but without <see ns="OA_BusinessObject" cref="ID">record ID</see> availability.
        /// <note type="implementnotes">
        /// <see cref="BusinessObject.Item.GetByID">GetByID</see> method is more preferable to use result in performance.
        /// </note>
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            // Works the same way as Get: it sets the key and runs GetProperties on the ID path
            // with the Update action.
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update, true);
        }

        /// <summary>
        /// Getting the public properties from the database based on data in the <see cref="BusinessObject.Item.ID">ID</see> public property
        /// or the fields<see cref="BusinessObject.Item.Code">Code</see> or <see cref="BusinessObject.Item.InventoryNumber">InventoryNumber</see> if the property is empty
        /// <see cref="BusinessObject.Item.ID">ID</see>.
        /// <br /> Used internally in the class.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is returned.
        /// </summary>
        /// <param name="pUpdateAction">
        /// Determines whether the method called to receive data (<see cref="GalmeBex.ActionTypeENUM">Action_Read</see>),
        /// added a new record into the database (<see cref="GalmeBex.ActionTypeENUM">Action_New</see>), or to update a record
        /// (<see cref="GalmeBex.ActionTypeENUM">Action_Edit</see>).
        /// </param>
        /// <param name="GetInfoByID">
        /// Selection of a record in the subtable will be executed if it is <see cref="DORVOTRO_Tools.GetIntValue(String)">GetValueByID == true</see>,
        /// or value is not empty in the <see cref="Item.InventoryNumber">InventoryNumber</see> field.
        /// </param>
        private bool GetProperties(ActionTypeENUM pUpdateAction, bool GetInfoByID, bool GetInfoByInventoryNumber = false)
        {

            // The action is stored on the instance because Update, CheckProperties and RealDelete
            // read UpdateAction later.
            this.UpdateAction = pUpdateAction;

            //Очистка свойств класса
            ClearPublicVariables(GetInfoByID, GetInfoByInventoryNumber);

            //Определение доступности запрошеной операции для данной таблицы БД. Если таблица недоступна
            //для чтения выходим с "forse" = false
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // The properties were cleared just before, so a denied read leaves the object
                // empty apart from its lookup key.
                return false;
            }

            //Если !GetInfoByID - определяем ID по Code или InventoryNumber
            if (!GetInfoByID)
            {

                //проверим случай,когда нет значения для существующей записи.
                if (!GetInfoByInventoryNumber && this.Code.Trim() == "")
                {
                    // A blank Code cannot identify a record, so the lookup stops before any query
                    // runs.
                    return false;
                }

                //проверим случай,когда нет значения для существующей записи.
                if (GetInfoByInventoryNumber && this.InventoryNumber.Trim() == "")
                {
                    // A blank inventory number stops the lookup in the same way when looking up by
                    // inventory number.
                    return false;
                }


                // Looks up the ID by exact Code or InventoryNumber. Single quotes are doubled so
                // the value stays inside the N'...' literal. A result of 0 is treated below as not
                // found.
                _ID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(IDFieldName,
                    TableName,
                    (!GetInfoByInventoryNumber ? "WHERE [Code]=N'" + Code.Replace("'", "''") + "'" : "WHERE [InventoryNumber]=N'" + InventoryNumber.Replace("'", "''") + "'"),
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.oTrans));
                // The prefix retry applies only to Code lookups. An inventory number that is not
                // found keeps _ID at 0, and the main read with WHERE ID = 0 then normally returns
                // no row, which fails further down.
                if (_ID == 0 && !GetInfoByInventoryNumber)
                {
                    // Example: scanning 2000123012345 finds no item with that full code, so the
                    // 7-character prefix 2000123 is tried instead. That prefix matches an item
                    // stored with a weight code.
                    if (Code.Trim().Length >= 12)
                    {

                        _ID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue(IDFieldName,
                                                                              TableName, 
                                                                              "WHERE [Code]=N'" + Code.Trim().Substring(0, 7).Replace("'", "''") + "'",
                                                                              ActiveDatabase.DBCeConnection, 
                                                                              ActiveDatabase.DBConnection, 
                                                                              ActiveDatabase.CommandTimeout, 
                                                                              ActiveDatabase.oCeTrans, 
                                                                              ActiveDatabase.oTrans));
                       
                     if (_ID == 0)
                      {
                      return false;
                        }

                     
                    }

                    // Codes shorter than 12 characters that were not found exactly end the lookup
                    // here.
                    if (_ID == 0)
                    {
                        return false;
                    }
                }
        
                // Counts the records sharing the lookup key; the count is exposed as
                // ExistingItemsCount. A count above 1 means the key is not unique and the ID found
                // above is one of them. After a prefix match the full code is counted, so the
                // count can be 0.
                _ExistingItemsCount = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue( "SELECT COUNT(*) FROM [OA_Items]" +
                        (!GetInfoByInventoryNumber ? "WHERE [Code]=N'" + Code.Replace("'", "''") + "'" : "WHERE [InventoryNumber]=N'" + InventoryNumber.Replace("'", "''") + "'"),
                    ActiveDatabase.DBCeConnection, 
                    ActiveDatabase.DBConnection, 
                    ActiveDatabase.ConnectionTimeout, 
                    ActiveDatabase.oCeTrans, 
                    ActiveDatabase.oTrans));
            }
            //Подготовим данные для первого запроса.
            MyDORVOTRO_Tools.SaveDataToDatabasestructClear(MySaveDataToDatabase);

            //-------------------------------Запрос [OA_Items]  installed from the library BusinessObject----------
            string SQLString = "SELECT " +
                "[OA_StockUnits1].[Unit] AS [Unit]," +
                "[OA_Accounts1].[Account] AS [Register parent account]," +
                "[OA_ItemGroup1].[Name] AS [Group]," +
                "[OA_Manufacturers1].[Name] AS [Manufacturers]," +
                "[OA_Currencies1].[Currency] AS [Currency]," +
                "[OA_StockUnits2].[Unit] AS [Sale unit]," +
                "[OA_StockUnits3].[Unit] AS [Excise unit]" +
                " FROM [OA_StockUnits] AS [OA_StockUnits3]" +
                " RIGHT JOIN " +
                    "([OA_StockUnits] AS [OA_StockUnits2]" +
                    " RIGHT JOIN " +
                        "([OA_Currencies] AS [OA_Currencies1]" +
                        " RIGHT JOIN " +
                            "([OA_ItemGroup] AS [OA_ItemGroup1]" +
                            " RIGHT JOIN " +
                                "([OA_Manufacturers] AS [OA_Manufacturers1]" +
                                " RIGHT JOIN " +
                                    "([OA_Accounts] AS [OA_Accounts1]" +
                                    " RIGHT JOIN " +
                                        "([OA_StockUnits] AS [OA_StockUnits1] RIGHT JOIN [OA_Items]" +
                                        " ON [OA_StockUnits1].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID])" +
                                    " ON [OA_Accounts1].[OA_AccountsID]=[OA_Items].[OA_AccountsID])" +
                                " ON [OA_Manufacturers1].[OA_ManufacturersID]=[OA_Items].[OA_ManufacturersID])" +
                            " ON [OA_ItemGroup1].[OA_ItemGroupID]=[OA_Items].[OA_ItemGroupID])" +
                        " ON [OA_Currencies1].[OA_CurrenciesID]=[OA_Items].[OA_CurrenciesID])" +
                    " ON [OA_StockUnits2].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID_SaleUnit])" +
                " ON [OA_StockUnits3].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID_ExciseUnit]";
            // Index map of the seven query descriptions, which WorkingDataTable mirrors one for
            // one: 0 is the item row, 1 its saved OA_ItemStockUnits rows, 2 the same units from
            // the view for the grid, 3 the register unit, 4 the joined display names, 5 the grid's
            // field definitions and 6 the highest ID when adding.
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // For AddNew, _ID is 0, so this condition normally matches no row and DataTable_
            // starts empty.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            // Update and RealDelete pass this array to SetViewPermissionForStruct, so the view
            // name set here travels with the table description.
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            //------------------------------Запрос [OA_ItemStockUnits]  installed from the library BusinessObject----------
            MySaveDataToDatabase[1].TableName = "OA_ItemStockUnits";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ItemStockUnitsID";
            // Index 1 is the unit table that gets saved. Fill_ItemUnitsDataTable copies the grid
            // edits into its result before Update saves it.
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            // Permissions for the unit rows are taken from the unit view rather than from the item
            // view.
            MySaveDataToDatabase[1].ViewForPermission = "ViewOA_ItemStockUnits";

            //-------------------------------Запрос ViewOA_ItemStockUnits----------------------------------------
            MySaveDataToDatabase[2].TableName = "ViewOA_ItemStockUnits";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ItemStockUnitsID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            // The grid's source is read-only; grid edits reach the database only through index 1.
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            //-------------------------------Запрос StockUnits  installed from the library BusinessObject----------
            MySaveDataToDatabase[3].TableName = "OA_StockUnits";
            MySaveDataToDatabase[3].ID_FieldName = "OA_StockUnitsID";
            // Reads the row of the item's register unit. Its Unit value later overrides the _Unit
            // name taken from the joined query.
            MySaveDataToDatabase[3].WHERE_String = "WHERE OA_StockUnitsID IN (SELECT OA_StockUnitsID FROM OA_Items WHERE " + IDFieldName + " = " + _ID+")";
            MySaveDataToDatabase[3].TableIsNotForUpdate = true;

            //Установка параметров запроса
            MySaveDataToDatabase[4].SQL_SELECT_String =
                SQLString +   //SELECT TABLE and linked - необходимы для получения Unit
                " WHERE [OA_Items]." + IDFieldName +
                " = " + _ID;
            // Index 4 uses raw SQL with a chain of RIGHT JOINs, so the item row is kept even when
            // a linked unit, account, group, manufacturer or currency is missing. The missing
            // names come back as NULL.
            MySaveDataToDatabase[4].TableIsNotForUpdate = true;

            //---------------------------Запрос Поля табличной части----------------------------------------------
            MySaveDataToDatabase[5].TableName = "OA_ViewFields";
            MySaveDataToDatabase[5].ID_FieldName = "OA_ViewFieldsID";
            // Loads the column definitions stored for ViewOA_ItemStockUnits. They are exposed as
            // ItemUnitsFieldsDataTable at the end of this method.
            MySaveDataToDatabase[5].WHERE_String = "OA_ViewsID in (SELECT OA_ViewsID FROM OA_Views WHERE ViewName ='ViewOA_ItemStockUnits')";
            MySaveDataToDatabase[5].TableIsNotForUpdate = true;// запретим обновлять

            //---------------------------Если ADD
            //Если ADD - получим максимальный OA_ItemsID для нумерации кодов
            MySaveDataToDatabase[6].TableIsNotForUpdate = true;//запретим обновлять
            //если происходит добавление - установим дополнительный шестой запрос
            if (pUpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                // Index 6 receives a MAX query only when adding. Otherwise it stays as
                // SaveDataToDatabasestructClear left it, apart from the read-only flag.
                MySaveDataToDatabase[6].TableName = TableName;
                MySaveDataToDatabase[6].ID_FieldName = IDFieldName;
                // Example: if the highest OA_ItemsID is 41, this query returns 41, and the new
                // item's Code defaults to "42" further below.
                MySaveDataToDatabase[6].SQL_SELECT_String =
                   "SELECT MAX(" + IDFieldName + ") FROM " + TableName;
                MySaveDataToDatabase[6].TableIsNotForUpdate = true;//запретим обновлять
            }
            // The action is passed as its hash code, which for an int-based enum is its numeric
            // value. This overload takes no adapter references, unlike the list reads.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(),
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout))
            {

                // The tables from an earlier load stay in DataTable_ and in the unit tables on
                // this path, because they are reassigned only after a successful read.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                            "Can not get data!",
                                            MyDORVOTRO_Tools.ErrorDescription,
                                            MyDORVOTRO_Tools.ErrorCommand,
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            this.GetType().Name,
                                            "GetProperties",
                                            "DORVOTRO_Accounting");


                return false;
            }
       
            // DataTable_ is the item-row buffer that SetProperties writes into and
            // SaveOneToManyDataToDatabase saves.
            DataTable_ = WorkingDataTable[0];
            ItemUnitsDataTable = WorkingDataTable[1];
            ItemUnitsView = WorkingDataTable[2];
            // Two display columns are added to the grid. " " holds "=" and "Register unit" holds
            // the item's register unit in every row, so each row reads as a related unit set
            // against the register unit.
            ItemUnitsView.Columns.Add(" ", typeof(String));
            ItemUnitsView.Columns.Add("Register unit", typeof(String));
            // The handlers are attached to this freshly read table. ColumnChanging keeps "Related
            // unit" and "RelatedOA_StockUnitsID" consistent, and TableNewRow fills defaults for
            // new rows.
            ItemUnitsView.ColumnChanging += OnColumnChanging;
            ItemUnitsView.TableNewRow += OnTableNewRow;
            ItemUnitsView.RowDeleted += OnRowDeleting;


            //если запись не найдена и это не добавление
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0)
            {
                // An existing record that is not found fails here. Adding continues with an empty
                // DataTable_.
                return false;
            }
            // Fields are parsed only for Update. For Delete, the properties stay cleared except
            // the lookup key and _ID.
            if (UpdateAction == ActionTypeENUM.ActionType_Update && DataTable_.Rows.Count != 0)
            {
                //Разбор результата выборки основного запроса

                if (GetInfoByID)
                {
                    // On the ID path no count query ran, so the number of rows read is used as the
                    // count instead.
                    _ExistingItemsCount = DataTable_.Rows.Count;
                }
                // The ID is taken again from the row itself, so the properties describe exactly
                // the record that was loaded.
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                this.Name = DataTable_.Rows[0]["Name"].ToString().Trim();
                this.Code = DataTable_.Rows[0]["Code"].ToString().Trim();
                // SetProperties stores false as NULL in this column and in HasDoubleRegisterUnit.
                // GetBooleanValue must therefore read the empty text of a NULL as false for the
                // flag to round-trip.
                _CodeContainsWeight = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["CodeContainsWeight"].ToString().Trim());
                _HasDoubleRegisterUnit = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["HasDoubleRegisterUnit"].ToString().Trim());
                // Foreign keys go straight into private fields, skipping the property setters and
                // their lookup queries. Their display names come from index 4 instead.
                _OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_AccountsID"].ToString().Trim());
                _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ItemGroupID"].ToString().Trim());
                _OA_ManufacturersID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ManufacturersID"].ToString().Trim());
                this.InventoryNumber = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["InventoryNumber"].ToString().Trim());
                this.Comment = DataTable_.Rows[0]["Comment"].ToString().Trim();
                this.SalePrice = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["SalePrice"].ToString().Trim(), 8);
                _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_CurrenciesID"].ToString().Trim());
                // The unit IDs use int.Parse only after a DBNull check, so a NULL column leaves
                // the 0 set by ClearPublicVariables.
                if (!DBNull.Value.Equals(DataTable_.Rows[0]["OA_StockUnitsID"]))
                {
                    _OA_StockUnitsID = int.Parse(DataTable_.Rows[0]["OA_StockUnitsID"].ToString());                    
                }
                if (!DBNull.Value.Equals(DataTable_.Rows[0]["OA_StockUnitsID_SaleUnit"]))
                {
                    _OA_StockUnitsID_SaleUnit = int.Parse(DataTable_.Rows[0]["OA_StockUnitsID_SaleUnit"].ToString());
                }
                if (!DBNull.Value.Equals(DataTable_.Rows[0]["OA_StockUnitsID_ExciseUnit"]))
                {
                    _OA_StockUnitsID_ExciseUnit = int.Parse(DataTable_.Rows[0]["OA_StockUnitsID_ExciseUnit"].ToString());
                }
                this.ExciseRate = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["ExciseRate"].ToString().Trim(), 8);
                // ItemType and VATType are cast from their stored integers without a range check.
                // CheckProperties refuses VATType values outside Standard..Untaxed before any
                // save.
                this._ItemType = (ItemTypeENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["ItemType"].ToString());
                this.WrittenOff = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["WrittenOff"].ToString().Trim());
                this.VATType = (VATTypeItemENUM)MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["VATType"].ToString());
                this.ManufacturerNumber = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["ManufacturerNumber"].ToString());
                //разбор основной таблицы и запроса с LEFT JOIN
                if (WorkingDataTable[4].Rows.Count != 0)
                {
                    _ItemGroup = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Group"].ToString());
                    _Manufacturers = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Manufacturers"].ToString());
                    _Currencies = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Currency"].ToString());
                    _RegisterParentAccount = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Register parent account"].ToString());
                    _Unit = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Unit"].ToString());
                    _SaleUnit = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Sale unit"].ToString());
                    _ExciseUnit = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[4].Rows[0]["Excise unit"].ToString());
                }
                // A NULL CloseDate reads as empty text. The flag records the NULL and the date
                // gets DateTime's default, because a DateTime cannot hold null. SetProperties
                // writes NULL back while the flag is set.
                if (string.IsNullOrEmpty(DataTable_.Rows[0]["CloseDate"].ToString()))
                {
                    this.IsCloseDateNULL = true;
                    this.CloseDate = new DateTime();
                }
                else
                {
                    this.IsCloseDateNULL = false;
                    // A non-empty value is cast directly to DateTime.
                    this.CloseDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["CloseDate"], true);
                }
                // The expiry date follows the same NULL and flag rule as CloseDate.
                if (string.IsNullOrEmpty(DataTable_.Rows[0]["DateOfExpiration"].ToString()))
                {
                    this.IsDateOfExpirationNull = true;
                    this.DateOfExpiration = new DateTime();
                }
                else
                {
                    this.IsDateOfExpirationNull = false;
                    this.DateOfExpiration = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)DataTable_.Rows[0]["DateOfExpiration"], true);
                }
            }
            else
            {
                // Defaults for a new item come from the first row of the stock unit list and from
                // the MAX ID query.
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                {
                    //Установка дефолтных реквизитов для новой номенклатуры

                    //Установка базовой единицы измерения в первую запись из списка единиц измерения
                    StockUnits MyStockUnits = new StockUnits();
                    // With top 1 and no filter or sort, GetDataTable returns whichever unit the
                    // view yields first.
                    DataTable StockUnitsDataTable = MyStockUnits.GetDataTable(this.ActiveDatabase, 1, "", "");
                    if (StockUnitsDataTable.Rows.Count > 0)
                    {
                        _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(StockUnitsDataTable.Rows[0]["OA_StockUnitsID"].ToString());
                        _Unit = MyDORVOTRO_Tools.GetStringValue(StockUnitsDataTable.Rows[0]["Unit"].ToString());
                    }

                    //Нумерация кодов
                    if (WorkingDataTable[6].Rows.Count > 0)
                    {
                        // The default code is the highest existing ID plus one, not the highest
                        // code plus one. For example, MAX 41 gives Code "42".
                        this.Code = (MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[6].Rows[0][0].ToString()) + 1).ToString();
                    }
                }
            }
            // This runs for every action. When adding, _ID is 0, so index 3 is empty and the
            // default unit chosen above stays.
            if (WorkingDataTable[3].Rows.Count > 0)//если есть базовая единица измерения
            {
                if (!DBNull.Value.Equals(WorkingDataTable[3].Rows[0]["Unit"]))
                {
                    _Unit = WorkingDataTable[3].Rows[0]["Unit"].ToString().Trim();
                }
            }
            //Заполнение поля OA_ItemStockUnits.Unit например, GROSS  = "=", его нельзя редактировать
            for (int i = 0; i < ItemUnitsView.Rows.Count; i++)
            {
                // These writes raise OnColumnChanging, which ignores both columns because it
                // reacts only to "Related unit" and "RelatedOA_StockUnitsID".
                ItemUnitsView.Rows[i][" "] = "=";
                ItemUnitsView.Rows[i]["Register unit"] = _Unit;
            }
            // The field definitions are exposed only after a successful read, together with the
            // other tables set above.
            ItemUnitsFieldsDataTable = WorkingDataTable[5];
            return true;

        }
        /// <summary>
        /// Обработчики событий свойств связанных таблици 
        /// </summary>
        private void OnColumnChanging(object sender, System.Data.DataColumnChangeEventArgs args)
        {
            // SecondSetValue is true while this class itself writes into the row. Nested
            // ColumnChanging events raised by those writes return here instead of recursing.
            if (SecondSetValue)
            {
                return;
            }
            try
            {
                // Editing the unit name looks up its ID. On failure, the proposed value is
                // replaced by the current cell value, which cancels the edit.
                if (args.Column.ColumnName.Equals("Related unit"))//Related unit делаем доступным для редактирования.
                {
                    if (!ChangeRelatedUnit(args.ProposedValue.ToString(), args.Row))
                    {
                        args.ProposedValue = args.Row[args.Column.ColumnName];
                        SecondSetValue = true;
                    }
                }
                // This is the reverse direction: editing the ID looks up and shows the matching
                // unit name.
                if (args.Column.ColumnName.Equals("RelatedOA_StockUnitsID"))
                {
                    if (!ChangeRelatedOA_StockUnitsID(args.ProposedValue.ToString(), args.Row))
                    {
                        args.ProposedValue = args.Row[args.Column.ColumnName];
                        SecondSetValue = true;
                    }
                }
            }
            catch
            {
            }
            // The flag is reset after every outcome, including a swallowed exception, so the next
            // user edit is handled normally.
            SecondSetValue = false;
        }
        private bool ChangeRelatedUnit(String NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            // The name must match OA_StockUnits.Unit exactly. The lookup gives "" when no unit has
            // that name.
            string StockUnitsID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit=N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (StockUnitsID != "")
            {
                // This write raises ColumnChanging for the ID column, which returns at once
                // because SecondSetValue was set above.
                CurrentRow["RelatedOA_StockUnitsID"] = MyDORVOTRO_Tools.GetIntValue(StockUnitsID);
            }
            else
            {
                return false;
            }
            return true;
        }

        private bool ChangeRelatedOA_StockUnitsID(String NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            // Zero, empty or non-numeric text all give 0 here.
            int ID = MyDORVOTRO_Tools.GetIntValue(NewValue);
            if (ID == 0)
            {
                // An ID of 0 clears the relation: the ID becomes NULL and the name becomes empty.
                // For example, typing 0 blanks "Related unit".
                CurrentRow["RelatedOA_StockUnitsID"] = DBNull.Value;
                CurrentRow["Related unit"] = "";
                return true;
            }
            // Looks up the unit name for the new ID. An empty result means no such unit exists.
            string StockUnit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID=" + ID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (StockUnit != "")
            {
                CurrentRow["Related unit"] = StockUnit;
            }
            else
            {
                // An unknown ID blanks the name and returns false. OnColumnChanging then puts the
                // old ID back.
                CurrentRow["Related unit"] = "";
                return false;
            }
            return true;
        }
        private void OnTableNewRow(object sender, System.Data.DataTableNewRowEventArgs args)
        {
            // Wrapping the writes in SecondSetValue keeps OnColumnChanging from running lookups
            // while defaults are filled.
            SecondSetValue = true;
            // New rows start at a 1:1 ratio with no related unit chosen.
            args.Row["Related unit quantity"] = 1;
            args.Row["Related unit"] = "";
            args.Row[" "] = "=";
            args.Row["Measure"] = 1;
            args.Row["Stock register rate"] = 0;
            // IDs of 0 make Fill_ItemUnitsDataTable treat the row as new and add it to the saved
            // table.
            args.Row["OA_ItemsID"] = 0;
            args.Row["OA_ItemStockUnitsID"] = 0;
            args.Row["RelatedOA_StockUnitsID"] = DBNull.Value;
            args.Row["Code"] = "";
            // The row shows the item's current register unit, like the rows loaded in
            // GetProperties.
            args.Row["Register unit"] = _Unit;
            SecondSetValue = false;
        }
        private void OnRowDeleting(object sender, System.Data.DataRowChangeEventArgs args)
        {
        }

      
        /// <summary>Adding a new item to the database.</summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            // ActiveDatabase must be set first because GetProperties and the property setters it
            // triggers run queries through it.
            ActiveDatabase = pActiveDataBase;
            //Присвоим переменным значения свойств
            _ID = 0;
            // With both keys blank and the ID path chosen, no key lookup runs, and GetProperties
            // fills the defaults for a new record.
            Code = "";
            InventoryNumber = "";
            //Заполнение свойств класса значениями по-умолчанию
            return GetProperties(ActionTypeENUM.ActionType_Addnew, true);
        }
      
        /// <summary>
        /// Duplicate the values in the original record of a new.
        /// </summary>
        public bool Duplicate(
            DataBase pActiveDataBase,
            int pID
            )
        {
            // Duplicate loads the source record exactly as Get does.
            ActiveDatabase = pActiveDataBase;
            //Присвоим переменным значения свойств
            _ID = pID;
            //Заполнение свойств класса значениями из запроса + Установка UpdateAction в Action_New
            if (!GetProperties(ActionTypeENUM.ActionType_Update, true))
            {
                return false;
            }
            // After the load, _ID 0 and the Addnew action send the next Update() call down the add
            // path with the loaded values.
            _ID = 0;
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            return true;
        }
        /// <summary>
        /// Сlearing the properties of the class of information about the stock unit
        /// </summary>
        private void ClearPublicVariables(bool GetValueByID, bool GetInfoByInventoryNumber = false)
        {
            // Keeps whichever key the lookup will use: on the ID path _ID stays and both text keys
            // are blanked; otherwise Code or InventoryNumber stays and the other is blanked.
            if (GetValueByID)
            {
                Code = "";
                InventoryNumber = "";
            }
            else
            {
                if (GetInfoByInventoryNumber)
                {
                    Code = "";
                }
                else
                {
                    InventoryNumber = "";
                }
                // On the Code and InventoryNumber paths _ID is reset, because it is about to be
                // looked up.
                _ID = 0;
            }
            _CodeContainsWeight = false;
            _HasDoubleRegisterUnit = false;
            Name = "";
            _OA_StockUnitsID = 0;
            _Unit = "";
            _OA_StockUnitsID_SaleUnit = 0;
            _SaleUnit = "";
            _OA_AccountsID = 0;
            _ItemGroup = "";
            _Manufacturers = "";
            _OA_ItemGroupID = 0;
            _OA_ManufacturersID = 0;
            ManufacturerNumber = "";
            SalePrice = 0;
            ExciseRate = 0;
            _OA_StockUnitsID_ExciseUnit = 0;
            _ExciseUnit = "";
            Comment = "";
            // Unlike the other fields, this one goes through the property setter, which runs a
            // currency query. ActiveDatabase must therefore already be set when clearing.
            this.OA_CurrenciesID = 0;
            _RegisterParentAccount = "";
            // Defaults are the Commodity item type, Standard VAT, and no close or expiry date.
            _ItemType = ItemTypeENUM.Commodity;
            IsCloseDateNULL = true;
            WrittenOff = false;
            CloseDate = new DateTime();
            VATType = VATTypeItemENUM.Standard;
            IsDateOfExpirationNull = true;
            DateOfExpiration = new DateTime();
        }

        /// <summary>
        /// Ensuring changes related tables and sets the values of the class properties in the DataTable_ table.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// </summary>
        private bool SetProperties()
        {
            // DataTable_ must hold the row read by GetProperties. With no row there is nothing to
            // write into, so error 51146 is logged and Update stops.
            if (DataTable_.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51146,
                                        "",
                                        RecordVisualizer(),
                                        "",
                                        ErrorTypeENUM.ErrorType_Error,
                                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                        this.GetType().Name,
                                        "GetProperties",
                                        "DORVOTRO_Accounting");

                return false;
            }
            DataTable_.Rows[0]["Code"] = this.Code;
            //передадим значения на основную таблицу 

            if (!_CodeContainsWeight)
            {
                // A false flag is stored as NULL, not 0. HasDoubleRegisterUnit below follows the
                // same rule.
                DataTable_.Rows[0]["CodeContainsWeight"] = DBNull.Value;
            }
            else 
            {
                DataTable_.Rows[0]["CodeContainsWeight"] = _CodeContainsWeight;
            }
            if (!_HasDoubleRegisterUnit)
            {
                DataTable_.Rows[0]["HasDoubleRegisterUnit"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["HasDoubleRegisterUnit"] = _HasDoubleRegisterUnit;
            }
            DataTable_.Rows[0]["Name"] = this.Name;
            OA_StockUnitsIDChanged = false;
		    // Compares the stored register unit with the new one before it is overwritten.
		    // Example: stored 5 and new 8 give PrevOA_StockUnitsID 5 and the flag set, and Update
		    // later moves the entries from 5 to 8.
		    if(MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_StockUnitsID"].ToString()) != _OA_StockUnitsID)
		    {
				    PrevOA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_StockUnitsID"].ToString());
				    OA_StockUnitsIDChanged = true;
			    
		    }
            // The register unit is written unconditionally, even when it is 0. CheckProperties
            // refuses 0 later.
            DataTable_.Rows[0]["OA_StockUnitsID"] = _OA_StockUnitsID;

            // Optional foreign keys use 0 for none and are stored as NULL. The same pattern
            // follows for the excise unit, currency, account, group and manufacturer.
            if (_OA_StockUnitsID_SaleUnit == 0)
            {
                DataTable_.Rows[0]["OA_StockUnitsID_SaleUnit"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_StockUnitsID_SaleUnit"] = _OA_StockUnitsID_SaleUnit;
            }
            //Excise_Unit
            if (_OA_StockUnitsID_ExciseUnit == 0)
            {
                DataTable_.Rows[0]["OA_StockUnitsID_ExciseUnit"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_StockUnitsID_ExciseUnit"] = _OA_StockUnitsID_ExciseUnit;
            }
            if (_OA_CurrenciesID == 0)
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            }
            if (_OA_AccountsID == 0)
            {
                DataTable_.Rows[0]["OA_AccountsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_AccountsID"] = _OA_AccountsID;
            }
            DataTable_.Rows[0]["SalePrice"] = this.SalePrice;
            DataTable_.Rows[0]["ItemType"] = this._ItemType;
            if (_OA_ItemGroupID != 0)
            {
                DataTable_.Rows[0]["OA_ItemGroupID"] = _OA_ItemGroupID;
            }
            else
            {
                DataTable_.Rows[0]["OA_ItemGroupID"] = DBNull.Value;
            }

            if (_OA_ManufacturersID != 0)
            {
                DataTable_.Rows[0]["OA_ManufacturersID"] = _OA_ManufacturersID;
            }
            else
            {
                DataTable_.Rows[0]["OA_ManufacturersID"] = DBNull.Value;
            }

            DataTable_.Rows[0]["ExciseRate"] = this.ExciseRate;
            DataTable_.Rows[0]["ManufacturerNumber"] = ManufacturerNumber;
            // The inventory number is trimmed on save. CheckProperties also trims it before its
            // uniqueness query, so both compare the same text.
            DataTable_.Rows[0]["InventoryNumber"] = this.InventoryNumber.Trim();
            DataTable_.Rows[0]["Comment"] = this.Comment;

            // The NULL flags, not the DateTime values, decide whether a date is stored.
            if (IsCloseDateNULL)
            {
                DataTable_.Rows[0]["CloseDate"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["CloseDate"] = CloseDate;
            }

            if (IsDateOfExpirationNull)
            {
                DataTable_.Rows[0]["DateOfExpiration"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["DateOfExpiration"] = DateOfExpiration;
            }

            DataTable_.Rows[0]["WrittenOff"] = this.WrittenOff;
            DataTable_.Rows[0]["VATType"] = this.VATType;

            return true;
        }


        /// <summary>Updating a stock unit's properties in a database or adding a new one.
        /// <note type="implementnotes">
        /// For more details about error processing see
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorNumber">DORVOTRO_Tools.ErrorNumber</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorDescription">DORVOTRO_Tools.ErrorDescription</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorCommand">DORVOTRO_Tools.ErrorCommand</see> properties.
        /// <br />
        /// </note>
        /// </summary>
        public bool Update()
        {
            // The properties are written into DataTable_ first because IsActionEnable receives
            // DataTable_ and checks the row as it will be saved.
            if (!SetProperties())
            {
                return false;
            }
           
            //если добавляем: проверим, добавлена ли была запись с таким же ID
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            // CheckProperties also recomputes the grid rates and quantities and accepts the grid
            // changes, so it must run before Fill_ItemUnitsDataTable copies the grid.
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // Copies the grid rows into the saved unit table, keyed by OA_ItemStockUnitsID, and
            // renumbers SequenceNumber, which CopyTables relies on after the save.
            Fill_ItemUnitsDataTable("OA_ItemStockUnitsID");

            // The save steps from here to the commit run inside one transaction. Each failing save
            // step below rolls back before returning.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout);

            // Permissions are applied to the query descriptions for the current action before they
            // are saved.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // _ID is passed by reference so the save can set it. After the commit it is read again
            // from DataTable_.
            bool updateResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(),
                    ref _ID,
                    -1,
                    "",
                    MySaveDataToDatabase,
                    WorkingDataTable,
                    ActiveDatabase.DBCeConnection,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout,
                    ActiveDatabase.MakeActionLog,
                    ActiveDatabase.OA_UsersID,
                    this.GetType().Name
                    );

            if (!updateResult)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                    ActiveDatabase.isDBCompactEdition,
                    ref ActiveDatabase.oCeTrans,
                    ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                            "Error!",
                                            RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                            MyDORVOTRO_Tools.ErrorCommand,
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            this.GetType().Name,
                                            "Update",
                                            "DORVOTRO_Administrate");
                return false;
            }

            // For commodities and fixed assets with a parent register account, the Close flag of
            // the item's own sub-account under that parent is kept in step with the close date.
            if (_OA_AccountsID != 0)
            {
                if (this._ItemType == ItemTypeENUM.Commodity || this._ItemType == ItemTypeENUM.FixedAsset)
                {
                    DataTable SubTable1 = new DataTable();
                    MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_AccountsID],[Close] FROM [OA_Accounts] WHERE [ParentID]=" + _OA_AccountsID.ToString() + " AND [OA_ItemsID]=" + _ID.ToString(),
                                            SubTable1,
                                            ActiveDatabase.DBCeConnection,
						                    ActiveDatabase.DBConnection,
						                    ActiveDatabase.CommandTimeout,
						                    ActiveDatabase.oCeTrans,
						                    ActiveDatabase.oTrans);
                    // Example: the close date is cleared (IsCloseDateNULL true) while Close is 1,
                    // so Close is set to 0. A close date set while Close is 0 sets it to 1. When
                    // they already agree, no update runs.
                    if (SubTable1.Rows.Count != 0 && MyDORVOTRO_Tools.GetBooleanValue(SubTable1.Rows[0]["Close"].ToString()) == this.IsCloseDateNULL)
                    {
                        MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Accounts] SET [Close] =" + (!this.IsCloseDateNULL ? " 1 " : " 0 ") + "WHERE [OA_AccountsID]=" + SubTable1.Rows[0]["OA_AccountsID"].ToString(),
                                        ActiveDatabase.DBCeConnection,
						                ActiveDatabase.DBConnection,
						                ActiveDatabase.CommandTimeout,
						                ActiveDatabase.MakeActionLog,
						                ActiveDatabase.oCeTrans,
						                ActiveDatabase.oTrans,
						                ActiveDatabase.OA_UsersID,
						                this.GetType().Name,
						                "OA_Accounts",
                                        MyDORVOTRO_Tools.GetIntValue(SubTable1.Rows[0]["OA_AccountsID"].ToString()));

               }
                }
            }
            // Only edits do this: the entries on the item's accounts that still use the previous
            // register unit are moved to the new one. For example, OA_StockUnitsID 5 becomes 8 on
            // every such entry.
            if (UpdateAction == ActionTypeENUM.ActionType_Update)
            {
                if (this.OA_StockUnitsIDChanged)
                {
                        if (!MyDORVOTRO_Tools.RunSQLCommand("UPDATE [OA_Entries] SET [OA_StockUnitsID] =" + _OA_StockUnitsID.ToString()+
                        "WHERE [OA_AccountsID] IN (SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [OA_ItemsID]="+ _ID.ToString()+") AND [OA_StockUnitsID]="+PrevOA_StockUnitsID.ToString(),
                        ActiveDatabase.DBCeConnection,
                        ActiveDatabase.DBConnection,
                        ActiveDatabase.CommandTimeout,
                        ActiveDatabase.MakeActionLog,
                        ActiveDatabase.oCeTrans,
                        ActiveDatabase.oTrans,
                        ActiveDatabase.OA_UsersID,
                        this.GetType().Name,
                        "OA_Entries",
                        0))
                        {
                            // A failed entry update undoes the item save as well, because both ran
                            // in the same transaction.
                            MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                            ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                            return false;
                        }
                }
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans);


            // The ID of the saved row drives the follow-up read, which gives a new item its real
            // ID.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            // Обновим данные таблицы units в DataTable
            DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList_ = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] WorkingDataTableForList_ = new System.Data.DataTable[1];
            // The re-read targets the same table as index 1, to obtain the IDs assigned to newly
            // inserted unit rows.
            MySaveDataToDatabaseForList_[0].TableName = MySaveDataToDatabase[1].TableName;
            MySaveDataToDatabaseForList_[0].ID_FieldName = MySaveDataToDatabase[1].ID_FieldName;
            MySaveDataToDatabaseForList_[0].WHERE_String = "[OA_ItemsID]=" + _ID.ToString();
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(ActionTypeENUM.ActionType_Update.GetHashCode(),
                                        MySaveDataToDatabaseForList_,
                                        WorkingDataTableForList_,
                                        ActiveDatabase.DBCeConnection,
                                        ActiveDatabase.oCeTrans,
                                        ActiveDatabase.DBConnection,
                                        ActiveDatabase.oTrans,
                                        ActiveDatabase.CommandTimeout))
            {
                

                // This failure happens after the commit, so the record is already saved even
                // though Update returns false. The grid then keeps its pre-save ID values.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                            "Can not get data!",
                                            MyDORVOTRO_Tools.ErrorDescription,
                                            MyDORVOTRO_Tools.ErrorCommand,
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            this.GetType().Name,
                                            "GetProperties",
                                            "DORVOTRO_Accounting");

                return false;
            }
            // Matches the saved rows to the grid rows by SequenceNumber, so new grid rows receive
            // their database IDs.
            CopyTables(WorkingDataTableForList_[0], ItemUnitsView, "OA_ItemStockUnitsID");


            return true;

        }
        private void CopyTables(
            DataTable SourceTable,
            DataTable DestTable,
            string IDFieldName
            )
        {

            // Walks the destination rows in order and looks up each SequenceNumber in the source.
            // Unmatched rows keep their current ID.
            for (int i = 0; i < DestTable.Rows.Count; i++)
            {
                int findindex = MyDORVOTRO_Tools.FindInDataTable(SourceTable, "SequenceNumber", DestTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                if (findindex != -1)
                {
                    DestTable.Rows[i][IDFieldName] = SourceTable.Rows[findindex][IDFieldName];
                }
            }
            // AcceptChanges marks the grid as unchanged, so it reflects the saved state.
            DestTable.AcceptChanges();
        }


        /// <summary>Delete stock unit from the database by its predefined
        /// <see ns="OA_BusinessObject" cref="Item.ID">ID</see>,
        /// <see ns="OA_BusinessObject" cref="Item.InventoryNumber">InventoryNumber</see> or
        /// <see ns="OA_BusinessObject" cref="Item.Code">Code</see>.
        /// <note type="implementnotes">
        /// For more details about error processing see
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorNumber">DORVOTRO_Tools.ErrorNumber</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorDescription">DORVOTRO_Tools.ErrorDescription</see>,
        /// <see ns="GalmeBex" cref="DORVOTRO_Tools.ErrorCommand">DORVOTRO_Tools.ErrorCommand</see> properties.
        /// <br />
        /// </note>
        /// </summary>
        public bool Delete(string pCode, DataBase pActiveDataBase)
        {
            // The lookup is by Code only, including the 7-character prefix retry for codes of 12
            // or more characters.
            Code = pCode;
            ActiveDatabase = pActiveDataBase;
            // With the Delete action, GetProperties reads the tables but does not parse fields,
            // and RealDelete works on those loaded tables.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, false))
            {
                return false;
            }
            return RealDelete();
        }
        /// <summary>Delete StockUnit from the database by its predefined ID, InventoryNumber or Code</summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            // True selects the ID path, so no key lookup runs before the rows are read.
            if (!GetProperties(ActionTypeENUM.ActionType_Delete, true))
            {
                return false;
            }
            return RealDelete();
        }

        /// <summary>
        /// Delete record in the database.
        /// Used internally in the class.
        /// <br />Returns <b>true</b> if success, otherwise <b>false</b> is return.
        /// </summary>
        private bool RealDelete()
        {
         
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            // The permission check runs before the transaction, so a refusal opens no transaction.
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }


            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
            ActiveDatabase.isDBCompactEdition,
            ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans,
            ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // Sale prices that reference the item are deleted first, inside the same transaction.
            // Their result is not checked, and a later failure rolls them back too.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [OA_SalePrices] WHERE " + IDFieldName + "=" + _ID,
                       ActiveDatabase.DBCeConnection,
                       ActiveDatabase.DBConnection,
                       ActiveDatabase.CommandTimeout,
                       ActiveDatabase.MakeActionLog,
                       ActiveDatabase.oCeTrans,
                       ActiveDatabase.oTrans,
                       ActiveDatabase.OA_UsersID,
                       "BO_Items.Delete",
                       "OA_SalePrices",
                       _ID);
           

            // With the Delete action, the library removes the records described by
            // MySaveDataToDatabase using the tables that GetProperties loaded.
            bool deleteResult = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(),
                ref _ID,
                -1,
                "Name",
                MySaveDataToDatabase,
                WorkingDataTable,
                ActiveDatabase.DBCeConnection,
                ActiveDatabase.oCeTrans,
                ActiveDatabase.DBConnection,
                ActiveDatabase.oTrans,
                ActiveDatabase.CommandTimeout,
                ActiveDatabase.MakeActionLog,
                ActiveDatabase.OA_UsersID,
                this.GetType().Name);
            if (!deleteResult)
            
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
                ref ActiveDatabase.oCeTrans,
                ref ActiveDatabase.oTrans);
            
             ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber,
                                            "Error!",
                                            RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                                            MyDORVOTRO_Tools.ErrorCommand,
                                            ErrorTypeENUM.ErrorType_Error,
                                            Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                                            this.GetType().Name,
                                            "RealDelete",
                                            "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                ActiveDatabase.isDBCompactEdition,
            ref ActiveDatabase.oCeTrans,
            ref ActiveDatabase.oTrans);

            return true;
        }
        /// <summary>
        /// Returns the values of the public properties class as a string for errors.
        /// </summary>
        private string RecordVisualizer()
        {
            // Example: ID 42, code 1234567 and name Apples give "OA_ItemsID=42 [1234567] [Apples]"
            // followed by a line break.
            return IDFieldName + "=" + this._ID.ToString() + " [" + this.Code + "] [" + this.Name + "]\n";
        }

        /// <summary>
        /// Returns the table of related stock units, or a copy of the row with the given OA_ItemStockUnitsID.
        /// </summary>
        public DataTable GetDataTableItemUnits(int OA_ItemStockUnitsID = 0)
        {
            DataTable ReturnItemUnitsDataTable = new DataTable();
            if (OA_ItemStockUnitsID == 0)
            {
                // Zero returns the grid table itself, not a copy. Changes the caller makes go
                // straight into what Update saves.
                ReturnItemUnitsDataTable = ItemUnitsView;
            }
            else if (OA_ItemStockUnitsID > 0)
            {
                try
                {
                    // Select finds the matching rows and CopyToDataTable copies them. It throws
                    // when there are none, and the empty catch then lets the method return an
                    // empty table. Negative IDs also give an empty table.
                    return ItemUnitsView.Select("[OA_ItemStockUnitsID]='" + OA_ItemStockUnitsID + "'").CopyToDataTable();
                }
                catch
                {
                }
            }
            return ReturnItemUnitsDataTable;

        }

        /// <summary>
        /// Checks non-empty fields and field matching their template.
        /// </summary>
        public bool CheckProperties
            (ActionTypeENUM UpdateAction
                )
        {

            //проверим на количество записей в режиме Demo
            string ItemsSoursceCount;
            // In an evaluation copy the number of items is capped at 30. Adding is refused when 30
            // already exist, editing only when more than 30 exist, and deletes are not limited.
            if (ActiveDatabase.EvaluationCopy && UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                ItemsSoursceCount = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Items",
                                    ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ActiveDatabase.ConnectionTimeout,
            ActiveDatabase.oCeTrans,
            ActiveDatabase.oTrans);
                if ((UpdateAction == ActionTypeENUM.ActionType_Addnew && MyDORVOTRO_Tools.GetIntValue(ItemsSoursceCount) >= 30) ||
                    (UpdateAction == ActionTypeENUM.ActionType_Update && MyDORVOTRO_Tools.GetIntValue(ItemsSoursceCount) > 30))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of items allowed.</T>" + " (30)", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            //проверим на обязательные поля
            string MyOA_ItemsId;
            if (UpdateAction != ActionTypeENUM.ActionType_Delete)
            {
                // Code is required for every action except Delete. The message shows the Name so
                // the user can see which record failed.
                if (MyDORVOTRO_Tools.GetStringValue(Code) == "")
                {
                    ActiveDatabase.ErrorAdd(51141, "", "<T>Name</T>[" + Name + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting");
                    return false;
                }
                if (_CodeContainsWeight)
                {
                    // A weight code must be exactly 7 characters. The CodeContainsWeight setter
                    // pads or cuts Code to 7, but a Code assigned after the flag is set is not
                    // adjusted.
                    if (Code.Length != 7)
                    {
                        ActiveDatabase.ErrorAdd(51238, "", "<T>Code</T> [" + Code + "] (" + Code.Length + "<> 7)", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                        return false;
                    }


                    // Another item with the same 7-character code is refused. The current ID is
                    // excluded so an edit does not clash with itself, and a new item with ID 0 is
                    // compared with all items.
                    MyOA_ItemsId = MyDORVOTRO_Tools.GetValue("SELECT [OA_ItemsID] FROM [OA_Items] WHERE [Code]=N'" + Code.Substring(0, 7).Replace("'", "''") + "' AND " + IDFieldName + "<>" + this.ID.ToString(),
                                    ActiveDatabase.DBCeConnection,
            ActiveDatabase.DBConnection,
            ActiveDatabase.CommandTimeout,
            ActiveDatabase.oCeTrans,
            ActiveDatabase.oTrans);
                    if (MyOA_ItemsId != "")
                    {
                        ActiveDatabase.ErrorAdd(51127, "", "<T>Code</T> [" + Code.Substring(0, 7).Replace(" ", "") + "]\n<T>Name</T> [" +
                            MyDORVOTRO_Tools.GetValue("SELECT [Name] FROM [OA_Items] WHERE [OA_ItemsID]=" + MyOA_ItemsId,
                                    ActiveDatabase.DBCeConnection,
                                    ActiveDatabase.DBConnection,
                                    ActiveDatabase.CommandTimeout,
                                    ActiveDatabase.oCeTrans,
                                    ActiveDatabase.oTrans) +
                            "]\nOA_ItemsID [" + MyOA_ItemsId + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                        return false;
                    }
                }

                // VATType is cast from an integer when loaded, so values outside 0..Untaxed can
                // reach this check and are refused.
                if (this.VATType < 0 || this.VATType > VATTypeItemENUM.Untaxed)
                {
                    ActiveDatabase.ErrorAdd(51218, "", "VATType=" + (int)VATType + ". <T>Valid values</T>: <T>Standard</T> = 0, <T>ZeroRate</T> = 1, <T>Untaxed</T> = 2", "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            // The register unit check also runs for Delete.
            if (_OA_StockUnitsID == 0)
            {
                ActiveDatabase.ErrorAdd(51022, "", "<T>Set Register stock unit.</T>\r\n<T>Item Code</T> " + Code, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting");
                return false;
            }
            //проверим InventoryNumber на уникальность
            if (InventoryNumber.Trim() != "")
            {
                DataTable SubTable0;

                SubTable0 = new DataTable();

                // Duplicate inventory numbers are refused. On an edit the item's own row is
                // excluded; on add every row counts.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_ItemsID],[Code],[Name] FROM [OA_Items] WHERE [InventoryNumber]=N'" +
                    InventoryNumber.Trim().Replace("'", "''") + "'" +
                    (UpdateAction == ActionTypeENUM.ActionType_Update ? " AND [OA_ItemsID]<>" + ID.ToString() : ""),
                                   SubTable0,
                                    ActiveDatabase.DBCeConnection,
                                    ActiveDatabase.DBConnection,
            ActiveDatabase.ConnectionTimeout,
            ActiveDatabase.oCeTrans,
            ActiveDatabase.oTrans);
                if (SubTable0.Rows.Count != 0)
                {
                    ActiveDatabase.ErrorAdd(51230, "", "<T>Inventory number</T>[" + InventoryNumber + "]\nOA_ItemsID [" + SubTable0.Rows[0]["OA_ItemsID"].ToString() + "]\n[" + SubTable0.Rows[0]["Code"].ToString() + "] " + SubTable0.Rows[0]["Name"].ToString(), "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }

            for(int i = 0; i < ItemUnitsView.Rows.Count;i++)
            {

                // A related unit equal to the register unit is refused, so the register unit never
                // has its own row in the unit table.
                if (MyDORVOTRO_Tools.GetIntValue(ItemUnitsView.Rows[i]["RelatedOA_StockUnitsID"].ToString()) == this._OA_StockUnitsID)
                {
                    ActiveDatabase.ErrorAdd(51126, "", "<T>Register unit</T> [" + ItemUnitsView.Rows[i]["Related unit"].ToString() + "] \r\n<T>Item Code</T> " + Code, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Accounting");
                    return false;
                }
                ItemUnitsView.Rows[i]["Stock register rate"] = 0;
                // A zero quantity becomes 1 so that the division below cannot be by zero.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Related unit quantity"].ToString(), 8) == 0)
                {
                    ItemUnitsView.Rows[i]["Related unit quantity"] = 1;
                }
                    if (MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Related unit quantity"].ToString(), 8) != 0)
                    {
                        // The rate is Measure divided by quantity. For example, Measure 12 with
                        // quantity 1 gives 12, and Measure 1 with quantity 1000 gives 0.001.
                        ItemUnitsView.Rows[i]["Stock register rate"] = MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Measure"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Related unit quantity"].ToString(), 8);
                    }
                    else
                    {
                        ItemUnitsView.Rows[i]["Stock register rate"] = 0;
                    }
                    // Accepting changes inside the loop commits each recomputed row at once.
                    ItemUnitsView.AcceptChanges();
            }

            // With two register units the sale unit acts as the second one, so it must be set and
            // must differ from the register unit.
            if (_HasDoubleRegisterUnit)
            {
                if (_OA_StockUnitsID_SaleUnit == 0)
                {
                        ActiveDatabase.ErrorAdd(51241, "", RecordVisualizer(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "DORVOTRO_Accounting");
                        return false;
		        }
                if (_OA_StockUnitsID == _OA_StockUnitsID_SaleUnit)
                {
                    ActiveDatabase.ErrorAdd(51242, "", RecordVisualizer() + " <T>Register unit</T> [" + Unit + "] <T>Transaction unit</T>(<T>Sale unit</T>) [" + SaleUnit + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            else
            {
                // Otherwise, a sale unit other than the register unit must appear among the grid's
                // related units, so that a conversion rate exists for it. For example, register
                // unit pcs with sale unit box and no box row gives error 51213.
                if (_OA_StockUnitsID != _OA_StockUnitsID_SaleUnit && _OA_StockUnitsID_SaleUnit != 0 && ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + OA_StockUnitsID_SaleUnit + "'").Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51213, "", RecordVisualizer() + " <T>Sale unit</T> [" + SaleUnit + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "DORVOTRO_Accounting");
                    return false;
                }
                // The excise unit follows the same rule: if it differs from the register unit, it
                // needs a grid row.
                if (_OA_StockUnitsID != _OA_StockUnitsID_ExciseUnit && _OA_StockUnitsID_ExciseUnit != 0 && ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + _OA_StockUnitsID_ExciseUnit + "'").Length == 0)
                {
                    ActiveDatabase.ErrorAdd(51247, "", RecordVisualizer() + " <T>Excise unit</T> [" + ExciseUnit + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            ItemUnitsView.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Fill data in coded table of stock unit.
        /// </summary>
        public void ItemUnitsDataTable_SetDefaults(int RoesIndex )
        {
            // RoesIndex must be a valid grid row index. The writes raise OnColumnChanging, which
            // ignores these columns.
            ItemUnitsView.Rows[RoesIndex]["Related unit quantity"] = 1;
			ItemUnitsView.Rows[RoesIndex][" "] = "=";
			ItemUnitsView.Rows[RoesIndex]["Measure"] = 1;
			ItemUnitsView.Rows[RoesIndex]["Register unit"] = _Unit;
        }
          
        /// <summary>Copies data from a <see ns="OA_BusinessObject" cref="Item"/> (details tables) to internal class <see cref="OA_BusinessObject.ItemUnitsDataTable">DataTable ItemUnitsDataTable</see>.
        /// </summary>
        public void Fill_ItemUnitsDataTable(string RelTableIdFieldName)
        {
            System.Data.DataRow NewItemUnitsDataTableRow;
            //1. Delete from ItemUnitsDataTable a row if it is not in ItemUnitsView
            for(int i=0; i < ItemUnitsDataTable.Rows.Count; i++)
            {
	            // Step 1: rows of the saved table with ID 0, or whose ID no longer appears in the
	            // grid, are marked deleted.
	            if (MyDORVOTRO_Tools.GetIntValue(ItemUnitsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
	            {
                   ItemUnitsDataTable.Rows[i].Delete();
	            }
	            else if (MyDORVOTRO_Tools.FindInDataTable(ItemUnitsView, RelTableIdFieldName, ItemUnitsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
	            {
		            ItemUnitsDataTable.Rows[i].Delete();
	            }
            }
            //2. copy all row from ItemUnitsView to ItemUnitsDataTable
			bool AddIt = false;
			for (int i = 0; i < ItemUnitsView.Rows.Count; i++)
			{
				AddIt = false;
				int FindIndex = -1;
				// Step 2: grid rows with a positive ID update their counterpart in place. Rows
				// with ID 0 or no counterpart become new rows.
				if (MyDORVOTRO_Tools.GetIntValue(ItemUnitsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
				{
					FindIndex = MyDORVOTRO_Tools.FindInDataTable(ItemUnitsDataTable, RelTableIdFieldName, ItemUnitsView.Rows[i][RelTableIdFieldName].ToString(), 0, false);
				}
					
				if (FindIndex == -1)
				{
					AddIt = true;
				}
		
				if (AddIt)
				{
					NewItemUnitsDataTableRow = ItemUnitsDataTable.NewRow();
				}
				else
				{
					NewItemUnitsDataTableRow = ItemUnitsDataTable.Rows[FindIndex];
				}
	
				NewItemUnitsDataTableRow["RelatedUnitQuantity"] = ItemUnitsView.Rows[i]["Related unit quantity"];
				NewItemUnitsDataTableRow["RelatedOA_StockUnitsID"] = ItemUnitsView.Rows[i]["RelatedOA_StockUnitsID"];		
				NewItemUnitsDataTableRow["Measure"] = ItemUnitsView.Rows[i]["Measure"];
				// The rate is Measure divided by quantity, as in CheckProperties, which has
				// already turned zero quantities into 1 when called from Update.
				NewItemUnitsDataTableRow["StockRegisterRate"] = MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Measure"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(ItemUnitsView.Rows[i]["Related unit quantity"].ToString(), 8);

				// Both tables get the same 1-based SequenceNumber; for example, the third grid row
				// gets 3 in both. CopyTables uses this number to carry new database IDs back to
				// the grid.
				ItemUnitsView.Rows[i]["SequenceNumber"] = i + 1;//заново проставим порядковый номер
				NewItemUnitsDataTableRow["SequenceNumber"] = i + 1;//заново проставим порядковый номер
				if (AddIt)
				{
					ItemUnitsDataTable.Rows.Add(NewItemUnitsDataTableRow);
				}
			}
        }

        /// <summary>
        /// The formation of points stock unit through its unique identifier
        /// </summary>
        public double StockRegisterRate(
            int OA_ItemsID,
            int OA_StockUnitsID,
            DataBase pActiveDatabase
            )
        {
            // The Measure arrays are reallocated on every call, so they hold only this call's
            // queries and results.
            MeasureMySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            MeasureWorkingDataTableForList = new DataTable[2];
   
            // Query 0 only tests whether the item exists. Query 1 reads the stored rate of the
            // requested unit for that item.
            MeasureMySaveDataToDatabaseForList[0].SQL_SELECT_String ="SELECT [OA_StockUnitsID] FROM [OA_Items] WHERE [OA_ItemsID]=" + OA_ItemsID.ToString();
            MeasureMySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [StockRegisterRate] FROM [OA_ItemStockUnits]" +
                        " WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() + " AND [RelatedOA_StockUnitsID]=" + OA_StockUnitsID.ToString();
            // The read is wrapped in a transaction on the passed database: it is rolled back on
            // failure and committed on success.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction,
                   pActiveDatabase.isDBCompactEdition,
                   pActiveDatabase.DBCeConnection,
                   pActiveDatabase.DBConnection,
                   ref pActiveDatabase.oCeTrans,
                   ref pActiveDatabase.oTrans,
                   pActiveDatabase.CommandTimeout);

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                       MeasureMySaveDataToDatabaseForList,
                                       MeasureWorkingDataTableForList,
                                       pActiveDatabase.DBCeConnection,
                                       ref DBCeSqlCeDataAdapter,
                                       pActiveDatabase.oCeTrans,
                                       pActiveDatabase.DBConnection,
                                       ref DBSqlDataAdapter,
                                       pActiveDatabase.oTrans,
                                       pActiveDatabase.CommandTimeout))
            {
                
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,
                    pActiveDatabase.isDBCompactEdition,
                    ref pActiveDatabase.oCeTrans,
                    ref pActiveDatabase.oTrans);
           
                // A failed read returns 0, the same value as a missing item.
                return 0;
            }
            
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction,
                pActiveDatabase.isDBCompactEdition,
         ref pActiveDatabase.oCeTrans,
         ref pActiveDatabase.oTrans);

            // Results: 0 if the item does not exist, 1 if it exists but the unit has no row,
            // otherwise the stored rate. CheckProperties refuses a row for the register unit, so
            // the register unit yields 1.
            if (MeasureWorkingDataTableForList[0].Rows.Count > 0)//если есть Item
            {
                if (MeasureWorkingDataTableForList[1].Rows.Count > 0)//если есть связь в OA_ItemStockUnits
                {
                    return (MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataTableForList[1].Rows[0][0].ToString(), 8));
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculation of the fraction of measurements by identifiers.
        /// </summary>
        public double StockRegisterRateDifference(
            int OA_ItemsID,
            int PreviousOA_StockUnitsID,
            int OA_StockUnitsID,
            DataBase pActiveDatabase
            )
        {
            MeasureMySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            MeasureWorkingDataTableForList = new DataTable[3];

            // Query 0 gives the item's register unit. Queries 1 and 2 give the stored rates of the
            // previous and the new unit.
            MeasureMySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT [OA_StockUnitsID] FROM [OA_Items] WHERE [OA_ItemsID]=" + OA_ItemsID.ToString();
            MeasureMySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [StockRegisterRate] FROM [OA_ItemStockUnits]" +
                        " WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() + " AND [RelatedOA_StockUnitsID]=" + PreviousOA_StockUnitsID.ToString();
            MeasureMySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT [StockRegisterRate] FROM [OA_ItemStockUnits]" +
                        " WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() + " AND [RelatedOA_StockUnitsID]=" + OA_StockUnitsID.ToString();

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                       MeasureMySaveDataToDatabaseForList,
                                       MeasureWorkingDataTableForList,
                                       pActiveDatabase.DBCeConnection,
                                       pActiveDatabase.oCeTrans,
                                       pActiveDatabase.DBConnection,
                                       pActiveDatabase.oTrans,
                                       pActiveDatabase.ConnectionTimeout))
            {
                // A failed read returns 1, which leaves the values unconverted.
                return 1;
            }
            // Both rates start at 1, the value the register unit has implicitly. They are replaced
            // only for a non-register unit that has a stored row.
            double ReStockRegisterRate = 1;
            double RealStockRegisterRate = 1;
            if (MeasureWorkingDataTableForList[0].Rows.Count > 0)//если есть Item
            {
                if (MyDORVOTRO_Tools.GetIntValue(MeasureWorkingDataTableForList[0].Rows[0][0].ToString()) != PreviousOA_StockUnitsID)//если это не базовая единица
                {
                    if (MeasureWorkingDataTableForList[1].Rows.Count > 0)
                    {
                        ReStockRegisterRate = MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataTableForList[1].Rows[0][0].ToString(), 8);
                    }
                }
                if (MyDORVOTRO_Tools.GetIntValue(MeasureWorkingDataTableForList[0].Rows[0][0].ToString()) != OA_StockUnitsID)//если это не базовая единица
                {
                    if (MeasureWorkingDataTableForList[2].Rows.Count > 0)
                    {
                        RealStockRegisterRate = MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataTableForList[2].Rows[0][0].ToString(), 8);
                    }
                }
                // Example: the previous unit is a box with rate 12 and the new unit is the
                // register unit, so Re is 12, Real is 1 and the result is 1/12 ≈ 0.0833. Going the
                // other way gives 12. A stored rate of 0 on either side gives 1.
                if (ReStockRegisterRate != 0 && RealStockRegisterRate != 0)
                {
                    return (RealStockRegisterRate / ReStockRegisterRate);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                // A missing item also gives 1.
                return 1;
            }
        }

        /// <summary>
        /// Calculation of the fraction of measurements by name.
        /// </summary>
        public double StockRegisterRateDifference(
            int OA_ItemsID,
            string PreviousUnit,
            string Unit,
            DataBase pActiveDatabase
            )
        {
            MeasureMySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            MeasureWorkingDataTableForList = new DataTable[3];

            // Works like the ID overload, but units are matched by name through OA_StockUnits.
            // Query 0 returns the name of the register unit.
            MeasureMySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT [Unit] FROM [OA_StockUnits] RIGHT JOIN [OA_Items] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID]  WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() ;
            // Null unit names are treated as "" in the SQL, and single quotes are doubled.
            MeasureMySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [StockRegisterRate] FROM [OA_StockUnits] RIGHT JOIN [OA_ItemStockUnits] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ItemStockUnits].[RelatedOA_StockUnitsID] " +
                        "WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() + " AND [OA_StockUnits].[Unit]=N'" + (PreviousUnit ?? "").Replace("'", "''") + "'";
            MeasureMySaveDataToDatabaseForList[2].SQL_SELECT_String = "SELECT [StockRegisterRate] FROM [OA_StockUnits] RIGHT JOIN [OA_ItemStockUnits] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ItemStockUnits].[RelatedOA_StockUnitsID] " +
                        "WHERE [OA_ItemsID]=" + OA_ItemsID.ToString() + " AND [OA_StockUnits].[Unit]=N'" + (Unit ?? "").Replace("'", "''") + "'";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1,
                                       MeasureMySaveDataToDatabaseForList,
                                       MeasureWorkingDataTableForList,
                                       pActiveDatabase.DBCeConnection,
                                       pActiveDatabase.oCeTrans,
                                       pActiveDatabase.DBConnection,
                                       pActiveDatabase.oTrans,
                                       pActiveDatabase.ConnectionTimeout))
            {
                return 1;
            }
            double ReStockRegisterRate = 1;
            double RealStockRegisterRate = 1;
            if (MeasureWorkingDataTableForList[0].Rows.Count > 0)//если есть Item
            {
                // The comparison is exact text against the register unit's name, with PreviousUnit
                // and Unit used as passed, without trimming.
                if (MyDORVOTRO_Tools.GetStringValue(MeasureWorkingDataTableForList[0].Rows[0][0].ToString()) != PreviousUnit)//если это не базовая единица
                {
                    if (MeasureWorkingDataTableForList[1].Rows.Count > 0)
                    {
                        ReStockRegisterRate = MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataTableForList[1].Rows[0][0].ToString(), 8);
                    }
                }
                if (MyDORVOTRO_Tools.GetStringValue(MeasureWorkingDataTableForList[0].Rows[0][0].ToString()) != Unit)//если это не базовая единица
                {
                    if (MeasureWorkingDataTableForList[2].Rows.Count > 0)
                    {
                        RealStockRegisterRate = MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataTableForList[2].Rows[0][0].ToString(), 8);
                    }
                }
                if (ReStockRegisterRate != 0 && RealStockRegisterRate != 0)
                {
                    return (RealStockRegisterRate / ReStockRegisterRate);
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Get points stock unit
        /// </summary>
        public double StockRegisterRate(int pOA_StockUnitsID)
        {
            // No query runs; the method works from ItemUnitsDataTable as loaded or as last filled
            // by Fill_ItemUnitsDataTable. It gives 1 for the register unit, the stored rate for a
            // related unit, and 0 for an unknown unit.
            if (OA_StockUnitsID != pOA_StockUnitsID)
            {
                DataRow[] MeasureWorkingDataRowForList = ItemUnitsDataTable.Select("[RelatedOA_StockUnitsID]=" + pOA_StockUnitsID);
                if (MeasureWorkingDataRowForList.Length > 0)
                {
                    return (MyDORVOTRO_Tools.GetDoubleValue(MeasureWorkingDataRowForList[0]["StockRegisterRate"].ToString(), 8));
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 1;
            }
        }
        #endregion
        #region Properties

    	/// <summary>Unique StockUnit identifier. Read only field.</summary>
        public int ID
        {
            get { return _ID; }
        }
        /// <summary>
        /// Specifies the item type, used in import parser for registry packages, 
        /// and also determines the calculation of the weighted average price. Expression PackageContent table.
        /// </summary>
        public ItemTypeENUM ItemType { 
    	    get{ return _ItemType;}
    	    set{_ItemType = value;}
        }
	    /// <summary>
	    /// Name parent account for register with hierarchical accounting.
	    /// </summary>
		public string RegisterParentAccount 
        { 
			get{ return _RegisterParentAccount;}
			set { 
				        // The name is kept as given even when no account matches. The ID then
				        // becomes 0, and a non-blank name logs error 51190.
				        _RegisterParentAccount = value;
				        // Needs ActiveDatabase to be set, and matches OA_Accounts.Account exactly.
				        _OA_AccountsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_AccountsID", "OA_Accounts","[Account]=N'" + value.Replace("'", "''") + "'",ActiveDatabase.DBCeConnection,	ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans).ToString());
					if (_OA_AccountsID == 0 && value.Trim() != "")
					{
						ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[RegisterParentAccount]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
					}
				} 
        }
        /// <summary>Foreign key for accounts from which this item was registered.</summary>
        public int OA_AccountsID { 
    	    get{ return _OA_AccountsID;}
    	    // Setting the ID looks up the account name. Setting 0 gives an empty name without an
    	    // error.
    	    set{ _OA_AccountsID = value;
				//и сразу же получим название счёта
				_RegisterParentAccount = MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "[OA_AccountsID]=N'" +
						    value + "'",ActiveDatabase.DBCeConnection,	ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans);
					if (_RegisterParentAccount == "" && value!=0)
					{
						ActiveDatabase.ErrorAdd(51190,"",RecordVisualizer() + "[OA_AccountsID]=" + value,MyDORVOTRO_Tools.ErrorCommand,ErrorTypeENUM.ErrorType_Error,Path.GetFileName(Assembly.GetExecutingAssembly().Location),GetType().Name,"set property","DORVOTRO_Accounting");
					}
			}
        }
        /// <summary>
        /// Method for obtaining the selling price and currency unit for a "special" sales price,
        /// or if this price was not found - the price of the standard, the default currency.
        /// </summary>
	    public bool GetSalePriceBySalePriceTypes(ref double pSalePrice, ref int pOA_CurrenciesID, string pSalePriceType)
	    {
			// The price type is found by its Description. An unknown description gives ID 0, which
			// the overload below answers with the base price and false.
			int OA_SalePriceTypesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes","WHERE [Description]=N'" + (pSalePriceType ?? "").Replace("'", "''") + "'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
            return GetSalePriceBySalePriceTypes(ref pSalePrice, ref pOA_CurrenciesID, OA_SalePriceTypesID);
	    }
        /// <summary>
        /// Method for obtaining the sales price and currency unit for a "special" sales price,
        /// or if this price was not found - for the price of the standard, the default currency.
        /// </summary>
        public bool GetSalePriceBySalePriceTypes(ref double pSalePrice, ref int pOA_CurrenciesID, int OA_SalePriceTypesID)
        {
			//Значения по умолчанию от базового прайса
	        pSalePrice = this.SalePrice;
			// The ref values are preset to the base price and currency, so every false return
			// still leaves usable values.
			pOA_CurrenciesID = _OA_CurrenciesID;
			
			// Special prices need LicenseManagerialAccounting other than 0, a saved item and a
			// price type.
			if(this.ActiveDatabase.LicenseManagerialAccounting == 0 || this._ID == 0 || OA_SalePriceTypesID == 0)
			{
				//Если лицензия-бухгалтерия или OA_ItemsID не определен или OA_SalePriceTypesID - базовая цена не существующего товара - вернем от базовой цены
				return false;
			}

			DataTable SubTable1 = new DataTable();
			// Only a positive price whose price type is not closed (IsClosed NULL or 0) counts. If
			// several rows match, the first one is used.
			MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_SalePrices].[SalePrice],[OA_SalePrices].[OA_CurrenciesID] FROM [OA_SalePriceTypes] RIGHT JOIN [OA_SalePrices] ON [OA_SalePriceTypes].[OA_SalePriceTypesID]=[OA_SalePrices].[OA_SalePriceTypesID] WHERE [OA_SalePrices].[OA_ItemsID]=" + ID + " AND [OA_SalePrices].[OA_SalePriceTypesID] = " + OA_SalePriceTypesID + " AND [OA_SalePrices].[SalePrice]>0 AND ([OA_SalePriceTypes].[IsClosed] IS NULL OR [OA_SalePriceTypes].[IsClosed]=0)", 
				SubTable1, 
				ActiveDatabase.DBCeConnection,
				ActiveDatabase.DBConnection, 
				ActiveDatabase.CommandTimeout, 
				ActiveDatabase.oCeTrans,
				ActiveDatabase.oTrans);

			if (SubTable1.Rows.Count == 0)
			{
				return false;
				}
			pSalePrice = MyDORVOTRO_Tools.GetDoubleValue(SubTable1.Rows[0]["SalePrice"].ToString(), 8);
			pOA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(SubTable1.Rows[0]["OA_CurrenciesID"].ToString());
			return true;

        }

    	/// <summary>The barcode or PDV code stock unit.</summary>
    	public string Code 
        {
    	    get { return _Code; }
            // Environment.NewLine is removed, so a scanned or pasted code with a trailing line
            // break is stored without it. A null value throws because Replace is called on it.
            set { _Code = value.Replace(Environment.NewLine, ""); }
		}
        /// <summary>
        /// Includes a check that indicates that in this code is the weight of the goods.
        /// </summary>
        public bool CodeContainsWeight
        {
            set
            {
                _CodeContainsWeight = value;
                // Setting the flag to true forces Code to 7 characters. Setting it to false leaves
                // Code unchanged.
                if (_CodeContainsWeight)
                {
                    //Длина кода должны быть 7
                    if(_Code.Length <= 7)
                     {
						// Shorter codes are padded on the right and then every space becomes 0.
						// For example, "123" becomes "1230000", and a space inside the code also
						// turns into 0.
						string space = new string(' ', 7 - _Code.Length);
						_Code = _Code + space;
						_Code=_Code.Replace(" ", "0");
				     }
				    else
				    {
				    // Longer codes are cut; for example, "123456789" becomes "1234567".
				    _Code = _Code.Substring(0, 7);
				    }
                }
            }
            get { return _CodeContainsWeight; }
        }
        /// <summary>
        /// Indicates that the item is kept in two register units (requires the managerial accounting license).
        /// </summary>
        public bool HasDoubleRegisterUnit
        {
			set
			{
			    // A change is accepted only when LicenseManagerialAccounting is 1. Otherwise error
			    // 51214 is logged and the old value stays. Assigning the current value again skips
			    // the license check.
			    if (_HasDoubleRegisterUnit != value)
			    {
			        if(ActiveDatabase.LicenseManagerialAccounting == 1)
			        {
			            _HasDoubleRegisterUnit = value;
			        }
			        else
			        {
			            ActiveDatabase.ErrorAdd(51214, "", RecordVisualizer() + "[HasDoubleRegisterUnit]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Accounting");
			                                    
			        }
			    }
			}
			get { return _HasDoubleRegisterUnit; }
        }

    	/// <summary>
        /// <see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_CurrenciesID,
    	/// or returns empty result if OA_CurrenciesID does not exist.)
    	/// </summary>
        public string Currencies 
        { 
    	    set { 
    	        // The name is kept even when no currency matches. The ID then becomes 0, and a
    	        // non-blank name logs error 51190.
    	        _Currencies = value;
    	        _OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CurrenciesID", "OA_Currencies", "[Currency]=N'" + value.Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_CurrenciesID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Currency]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Currencies", "DORVOTRO_Accounting");
                }
            }
			get {return _Currencies;}
			
		}
		/// <summary>Foreign key of the link to the table OA_Currencies.</summary>
    	public int OA_CurrenciesID
        {
            get { return _OA_CurrenciesID; }
            set { 
                _OA_CurrenciesID = value;
                // Setting the ID looks up the currency name. Setting 0 gives an empty name without
                // an error.
                _Currencies = MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "[OA_CurrenciesID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_Currencies == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_CurrenciesID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OA_CurrenciesID", "DORVOTRO_Accounting");
                }
            }
        }

        /// <summary>
        /// Foreign key of the link to the table OA_StockUnits, the register unit to which all cost values are bound.
        /// </summary>
        public int OA_StockUnitsID
        {
            get { return _OA_StockUnitsID; }
            set {
                _OA_StockUnitsID = value;
                // Setting the ID looks up the unit name.
                _Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_Unit == "" && value != 0)
                {
                    //Добавим проверку на существование такой единицы измерения
                    string _OA_StockUnitsID_ = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (_OA_StockUnitsID_ == "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_StockUnitsID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    }
                }
            }
        }

        /// <summary>
        /// Foreign key of the link to the table OA_StockUnits, the unit used by default on sale.
        /// </summary>
        public int OA_StockUnitsID_SaleUnit
        {
            set {
                // Zero clears both the ID and the name without a query.
                if (value == 0)
                {
                    _OA_StockUnitsID_SaleUnit = 0;
                    _SaleUnit = "";
                    return;
                }
                _OA_StockUnitsID_SaleUnit = value;
                _SaleUnit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_SaleUnit == "" && value != 0)
                {
                    //Добавим проверку на существование такой единицы измерения
                    string _OA_StockUnitsID_ = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (_OA_StockUnitsID_ == "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_StockUnitsID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Sale_OA_StockUnitsID", "DORVOTRO_Accounting");
                    }
                }
            }
            // With no sale unit and SaleUnitIfIsNullGetUnit set, the getter returns the register
            // unit; for example, register 5 and sale 0 read as 5. SetProperties writes the private
            // field, so this fallback is never saved.
            get { if (_OA_StockUnitsID_SaleUnit == 0 && SaleUnitIfIsNullGetUnit)
						{
						return _OA_StockUnitsID;
						}
					else
						{
						return _OA_StockUnitsID_SaleUnit;
						}
					}
        }

        /// <summary>
        /// (<see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_StockUnitsID,
        /// and returns empty result if OA_StockUnitsID does not exist.) 
        /// </summary>
    	public string Unit 
        { 
            get { return _Unit; }
			set { 
                // The name is looked up by exact match. An unknown non-blank name sets the ID to 0
                // and logs 51190, and CheckProperties later refuses the missing register unit.
                _Unit = value;
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'","''") + "'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
                if (_OA_StockUnitsID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Unit]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                }
            }
        }
        /// <summary>
        /// (<see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_StockUnitsID_SaleUnit,
        /// or the register unit if the sale unit is empty and SaleUnitIfIsNullGetUnit is set.)
        /// </summary>
    	public string SaleUnit 
        { 
            set { 
                 // A blank name clears both the name and the ID without a query.
                 if (value.Trim() == "")
				{
					_SaleUnit = "";
					_OA_StockUnitsID_SaleUnit = 0;
					return;
				}
                _SaleUnit = value;
                _OA_StockUnitsID_SaleUnit = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'","''") + "'",ActiveDatabase.DBCeConnection,ActiveDatabase.DBConnection,ActiveDatabase.CommandTimeout,ActiveDatabase.oCeTrans,ActiveDatabase.oTrans));
                if (_OA_StockUnitsID_SaleUnit == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Unit]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SaleUnit", "DORVOTRO_Accounting");
                }
            }
        	// The name follows the same fallback as OA_StockUnitsID_SaleUnit and returns the
        	// register unit's name when no sale unit is set.
        	get { if (_OA_StockUnitsID_SaleUnit == 0 && SaleUnitIfIsNullGetUnit)
						{return _Unit;}
					else
						{return _SaleUnit;}}
        }
        /// <summary>
        /// Foreign key of the link to the table OA_Manufacturers, which contains information about manufacturers and their stock unit filter.
        /// </summary>
    	public int OA_ManufacturersID
        {
            set
	            {
	                // Without the managerial license any change is refused with error 51214.
	                // Assigning the current value is allowed.
	                if (ActiveDatabase.LicenseManagerialAccounting != 1 && _OA_ManufacturersID != value)
	                {
	                    ActiveDatabase.ErrorAdd(51214, "", RecordVisualizer() + "[OA_ManufacturersID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
	                }
	                else
	                {
	                	_OA_ManufacturersID = value;
                    		// Setting the ID looks up the manufacturer name, and an unknown
                    		// non-zero ID logs 51190.
                    		_Manufacturers = MyDORVOTRO_Tools.GetValue ( "Name", "OA_Manufacturers" , "[OA_ManufacturersID]=" + value, ActiveDatabase.DBCeConnection,	ActiveDatabase.DBConnection,	ActiveDatabase.CommandTimeout,	ActiveDatabase.oCeTrans,		ActiveDatabase.oTrans);
	                    	if (_Manufacturers=="" && value!=0) {
		                ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_ManufacturersID]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
		        }
	                }
	        }
            get { return _OA_ManufacturersID; }
        }
        /// <summary>(<see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_ManufacturersID.) </summary>
    	public string Manufacturer
        {
            get { return _Manufacturers; }
		    set
		    {
                    // The license rule matches OA_ManufacturersID, compared here by name instead
                    // of by ID.
                    if (ActiveDatabase.LicenseManagerialAccounting != 1 && _Manufacturers != value)
                    {
                        ActiveDatabase.ErrorAdd(51214, "", RecordVisualizer() + "[Manufacturers]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    }
                    else
                    {
		    	_Manufacturers = value;
                    	    _OA_ManufacturersID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ManufacturersID",
                        	        "OA_Manufacturers",
                                	"[Name]=N'" + value.Replace("'", "''") + "'",
                               	        ActiveDatabase.DBCeConnection,
	                                ActiveDatabase.DBConnection,
        	                        ActiveDatabase.CommandTimeout,
	                                ActiveDatabase.oCeTrans,
        	                        ActiveDatabase.oTrans).ToString());
                    	if (_OA_ManufacturersID == 0 && value.Trim() != "")
                    	{
                        	ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Manufacturers]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                    	}
                    }
		    }
        } 
    	/// <summary>Foreign key of the link to the table OA_ItemGroup, which contains information about the grouping of the stock unit.</summary>
        public int OA_ItemGroupID
        {
            get { return _OA_ItemGroupID; }
            // Unlike manufacturers, item groups need no license. The group name is looked up at
            // once.
            set { _OA_ItemGroupID = value; // Также установим название группы
                _ItemGroup = MyDORVOTRO_Tools.GetValue("Name", 
			                                       "OA_ItemGroup",
			                                       "[OA_ItemGroupID]="+ value, 
			                                       ActiveDatabase.DBCeConnection, 
			                                       ActiveDatabase.DBConnection, 
			                                       ActiveDatabase.CommandTimeout, 
			                                       ActiveDatabase.oCeTrans, 
			                                       ActiveDatabase.oTrans);
                if (_ItemGroup == "" && value != 0)
                {
                    ActiveDatabase.ErrorAdd(51190, 
                       "", 
                       RecordVisualizer() + "[OA_ItemGroupID]=" + value, 
                       MyDORVOTRO_Tools.ErrorCommand, 
                       ErrorTypeENUM.ErrorType_Error, 
                       Path.GetFileName(Assembly.GetExecutingAssembly().Location), 
                       GetType().Name, 
                       "set property", 
                       "DORVOTRO_Accounting");
                }
            }
        }
        /// <summary>(<see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_ItemGroupID.) </summary>
        public string ItemGroup
        {
            get { return _ItemGroup; }
			set { 
                _ItemGroup = value;
                // The group is matched by exact name. An unknown non-blank name sets the ID to 0
                // and logs 51190.
                _OA_ItemGroupID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_ItemGroupID",
                            "OA_ItemGroup",
                            "[Name]=N'" + value.Replace("'", "''") + "'",
                            ActiveDatabase.DBCeConnection,
                            ActiveDatabase.DBConnection,
                            ActiveDatabase.CommandTimeout,
                            ActiveDatabase.oCeTrans,
                            ActiveDatabase.oTrans).ToString());
                if (_OA_ItemGroupID == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[ItemGroup]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "set property", "DORVOTRO_Accounting");
                }
            }
        }
        /// <summary>
        /// Sales price from declaration items.
        /// </summary>
    	public double SalePrice;

	    ///<summary>Excise duty rate from declaration items.</summary>
    	public double ExciseRate;

        /// <summary>
        /// Foreign key of the link to the table OA_StockUnits, containing the measures of stock unit within this documents row.
        /// </summary>
        public int OA_StockUnitsID_ExciseUnit
        {
			set {
                // Zero clears both the ID and the name without a query.
                if (value == 0)
                {
                    _OA_StockUnitsID_ExciseUnit = 0;
                    _ExciseUnit = "";
                    return;
                }
                _OA_StockUnitsID_ExciseUnit = value;
                _ExciseUnit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (_ExciseUnit == "" && value != 0)
                {
                    //Добавим проверку на существование такой единицы измерения
                    string _OA_StockUnitsID_ = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (_OA_StockUnitsID_ == "")
                    {
                        ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[OA_StockUnitsID]=" + value.ToString(), MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Sale_OA_StockUnitsID", "DORVOTRO_Accounting");
                    }
                }
            }
            // The getter falls back to the register unit when no excise unit is set, regardless of
            // SaleUnitIfIsNullGetUnit.
            get { if (_OA_StockUnitsID_ExciseUnit == 0)
						{
						return _OA_StockUnitsID;
						}
					else
						{
						return _OA_StockUnitsID_ExciseUnit;
						}
					}
        }

        /// <summary>
        /// If the unit of sales is not filled, it will match the unit register, as the default.
        /// </summary>
    	public bool SaleUnitIfIsNullGetUnit;

        /// <summary>(<see ns="OA_BusinessObject" cref="Item.Name">Name</see> that connected to link on OA_StockUnitsID)</summary>
    	public string ExciseUnit
        {
			set { 
                // A blank name clears both the name and the ID without a query.
                if (value.Trim() == "")
				{
					_ExciseUnit = "";
					_OA_StockUnitsID_ExciseUnit = 0;
					return;
				}
                _ExciseUnit = value;
                _OA_StockUnitsID_ExciseUnit = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_StockUnitsID_ExciseUnit == 0 && value.Trim() != "")
                {
                    ActiveDatabase.ErrorAdd(51190, "", RecordVisualizer() + "[Unit]=" + value, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SaleUnit", "DORVOTRO_Accounting");
                }
            }
			// Unlike the ID getter, the name getter has no fallback. With no excise unit it
			// returns the stored name.
			get { if (_OA_StockUnitsID_ExciseUnit == 0)
						{return _ExciseUnit;}
					else
						{return _ExciseUnit;}}
        }
        #endregion
        #region Public fields

	    /// <summary>Type of action to be performed on the record.</summary>
	    public ActionTypeENUM UpdateAction;

        /// <summary>Stock unit name.</summary>
        public string Name;        
        /// <summary>Last day of sale of this stock unit.</summary> 
        public DateTime CloseDate;        
        /// <summary>
        /// Meaningful only while IsDateOfExpirationNull is false. Otherwise it holds DateTime's
        /// default.
        /// </summary>
        public DateTime DateOfExpiration;        
        public bool IsDateOfExpirationNull;
        /// <summary>
        /// Written as given by SetProperties and read back through GetBooleanValue.
        /// </summary>
        public bool WrittenOff;        
        /// <summary>
        /// True means no close date. SetProperties then writes NULL, and Update uses the flag to
        /// set the Close flag of the item's account.
        /// </summary>
        public bool IsCloseDateNULL;
        /// <summary>Free form comment.</summary>
        public string Comment;
        /// <summary>VAT rate tax type.</summary>
        public VATTypeItemENUM VATType;
	    /// <summary>Invoice number item records in the accounting.</summary>
	    public string InventoryNumber 
        {
		    get { return _InventoryNumber; }
		    // Follows the same rule as Code: Environment.NewLine is stripped, and null throws.
		    set { _InventoryNumber = value.Replace(Environment.NewLine, ""); }
	    }
        /// <summary>The number of items with the same invoice number items in a database.</summary>
        public int ExistingItemsCount
        {
            // Comes from the count query on Code or InventoryNumber lookups, or from the rows read
            // on the ID path. It is 0 after a prefix match when the full code has no exact record.
            get { return _ExistingItemsCount; }
        }
        /// <summary>Cod of manufacturer.</summary>
        public string ManufacturerNumber;
	    #endregion
        #region Private variables

        /// <summary>
        /// Set by every entry point before use. The property setters, GetProperties and Update all
        /// read it, so using them on an instance where it was never set fails.
        /// </summary>
        private DataBase ActiveDatabase;
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

    	/// <summary>
    	/// Query descriptions and results for the list reads. ListFillData sizes them and
    	/// ListRefresh reuses them.
    	/// </summary>
    	private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;//для Из нескольких таблиц:
	    private System.Data.DataTable[] WorkingDataTableForList;						//для Из нескольких таблиц:
        /// <summary>
        /// Handed by reference to the list and rate reads, which may replace them.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        //Для получения размерностей из таблицы OA_ItemStockUnits
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MeasureMySaveDataToDatabaseForList;//для Из нескольких таблиц:
        /// <summary>
        /// Reused by the StockRegisterRate methods and reallocated on every call.
        /// </summary>
        private System.Data.DataTable[] MeasureWorkingDataTableForList;						//для Из нескольких таблиц:

        /// <summary>
        /// Holds the item row between GetProperties and Update.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        //Таблица данных о связанных единицах измерения
	    public System.Data.DataTable ItemUnitsView = new System.Data.DataTable();
	    /// <summary>
	    /// The OA_ItemStockUnits rows that get saved, filled from the grid by
	    /// Fill_ItemUnitsDataTable just before saving.
	    /// </summary>
	    private System.Data.DataTable ItemUnitsDataTable = new System.Data.DataTable();
		/// <summary>
		/// Column definitions for the unit grid, read from OA_ViewFields.
		/// </summary>
		public System.Data.DataTable ItemUnitsFieldsDataTable = new System.Data.DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

	    /// <summary>
	    /// DB_BeginTransaction sets this by reference, and the matching commit or rollback receives
	    /// it, so one value pairs each begin with its end.
	    /// </summary>
	    private bool IsExternalDBTransaction;
        /// <summary>
        /// Guards the grid's ColumnChanging handler against the writes this class makes itself.
        /// </summary>
        private bool SecondSetValue;
        private ItemTypeENUM _ItemType;
        
        /// <summary>
        /// Идентификатор единицы измерения, к которой привязаны все стоимостные показатели.
        /// </summary>
        private int _OA_StockUnitsID;
		// Идентификатор на единицу измерения, устанавливаемую по умолчанию при продаже.
		private int _OA_StockUnitsID_SaleUnit;
		/// <summary>
		/// Zero stands for a record that is not saved yet or was not found.
		/// </summary>
		private int _ID;
		private string _Unit;
		private string _SaleUnit;
		private string _RegisterParentAccount;
		private int _OA_AccountsID;
        private int _OA_CurrenciesID;
        private string _Currencies;
		private string _Code;
		private bool _HasDoubleRegisterUnit;
		private bool _CodeContainsWeight;
        private string _InventoryNumber;
        private int _ExistingItemsCount;
        private string _Manufacturers;
        private int _OA_ManufacturersID;
        private string _ItemGroup;
        private int _OA_ItemGroupID;
        private int _OA_StockUnitsID_ExciseUnit;
        private string _ExciseUnit;
        #endregion
        #region Работа с сетками
        /// <summary>DataSet for the list of records.</summary>
        public System.Data.DataSet ListDataSet;
	    #endregion
        #region Общие поля данных для всех классов BusinessObjects


        /// <summary>
        /// The seven result tables, parallel to MySaveDataToDatabase by index.
        /// </summary>
        DataTable[] WorkingDataTable = new DataTable[7];

        //Просмотры соответствующие этому классу (Первый - основной)
        public string ViewName = "ViewOA_Items";
        /// <summary>
        /// These names drive every query. ViewName is used for permissions and list reads,
        /// TableName for reading and saving, and IDFieldName as the key column.
        /// </summary>
        public string TableName = "OA_Items";
        public string IDFieldName = "OA_ItemsID";

        //(2)Разделим по сабтаблицам
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[7];

        private Tools BOTools = new Tools();

        #endregion
        /// <summary>
        /// Set by SetProperties and read by Update to move entries from PrevOA_StockUnitsID to the
        /// new register unit.
        /// </summary>
        private bool OA_StockUnitsIDChanged;
        private int PrevOA_StockUnitsID;

    }
}
