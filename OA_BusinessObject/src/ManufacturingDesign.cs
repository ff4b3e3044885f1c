/*
 * Loads, edits, saves and deletes one manufacturing design record (an item, its stock unit, a
 * quantity and a comment) together with its bill-of-materials rows, and reads lists of such
 * records. Get, GetByID, AddNew and Delete set ActiveDatabase and call GetProperties, which reads
 * the header table, the editable BOM table and the read-only BOM view, then hooks handlers onto
 * the view. Callers edit ManufacturingDesignBOMView. Update writes the properties into the header
 * row, mirrors the view into the editable BOM table and saves both inside one transaction.
 * ListFillData sets up the list read and ListRefresh runs it, sharing the list struct array and
 * data adapters between calls.
 */
using System;
using GalmeBex;
using System.IO;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Data.SqlServerCe;

namespace OA_BusinessObject
{
    /// <summary>
    /// Marked visible to COM so that COM clients can create and call this class.
    /// </summary>
    [ComVisible(true)]
    public class ManufacturingDesign
    {
        /// <summary>
        /// A single helper instance serves every query, read, save and transaction call. After a
        /// failed call, its ErrorNumber, ErrorDescription and ErrorCommand are read to build the
        /// error entry.
        /// </summary>
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        /// <summary>
        /// Set by Get, GetByID, AddNew, Delete and ListFillData. The property setters, Update and
        /// the row handlers all dereference it, so one of those methods must run first.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Chosen when the record is loaded (update, add-new or delete). Update later passes this
        /// same mode to the permission check and the save call.
        /// </summary>
        public GalmeBex.ActionTypeENUM UpdateAction;
        private ItemTypeENUM  _ItemType;
        private int  _ID;
        private int  _OA_ItemsID;
        private int  _OA_StockUnitsID;
        private string  _Unit;
        private string  _Code;
        private string  _Name;
        /// <summary>
        /// Starts at 1 after ClearPublicVariables, not 0.
        /// </summary>
        public double Quantity;
        public string Comment;
        /// <summary>
        /// Header rows read from TableName. SetProperties and Update work only on its first row.
        /// </summary>
        DataTable DataTable_ = new DataTable();
        /// <summary>
        /// The BOM rows that callers edit. The handlers attached in GetProperties fill lookup
        /// columns and sequence numbers as rows change.
        /// </summary>
        public DataTable ManufacturingDesignBOMView = new DataTable();
        /// <summary>
        /// Updatable rows of OA_ManufacturingDesignBOM. Fill_ManufacturingDesignBOMDataTable
        /// rebuilds them from the view before each save.
        /// </summary>
        public DataTable ManufacturingDesignBOMDataTable = new DataTable();
        /// <summary>
        /// Reused for every item lookup in SetOA_ItemsID; each GetByID call reloads it.
        /// </summary>
        Item MyItem = new Item();
        /// <summary>
        /// The view is used for reading and permission checks, the table for saving, and the field
        /// name for every id filter and key.
        /// </summary>
        public string ViewName = "ViewOA_ManufacturingDesign";
        public string TableName = "OA_ManufacturingDesign";
        public string IDFieldName = "OA_ManufacturingDesignID";

        public int ID
        {
            get
            {
                return _ID;
            }
        }
        public string Code
        {
            get
            {
                return _Code;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public int OA_ItemsID
        {
            get
            {
                return _OA_ItemsID;
                
            }
            set
            {
                // Clears every item-derived field first, so an id that matches no item leaves the
                // record with no item instead of the previous item's code, name and unit.
                _OA_ItemsID = 0;
                _Code = "";
                _Name = "";
                _OA_StockUnitsID = 0;
                _Unit = "";

                DataTable WorkingDataTable = new DataTable();
                // The RIGHT JOIN keeps the item even when it has no matching stock unit; in that
                // case Unit is DBNull, and ToString turns it into an empty string.
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_Items].[Code],[OA_Items].[Name],[OA_Items].[OA_StockUnitsID],[OA_StockUnits].[Unit] FROM [OA_StockUnits] RIGHT JOIN [OA_Items] " +
                        "ON [OA_StockUnits].[OA_StockUnitsID]=[OA_Items].[OA_StockUnitsID] WHERE [OA_ItemsID]=" + value, WorkingDataTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

                // The id and its details are stored only when the item row exists. For example,
                // value 0 or an unknown id leaves OA_ItemsID at 0. As a side effect, the item's
                // own stock unit replaces whatever unit was set before.
                if (WorkingDataTable.Rows.Count > 0)
                {
                    _OA_ItemsID = value;
                    _Code = WorkingDataTable.Rows[0]["Code"].ToString();
                    _Name = WorkingDataTable.Rows[0]["Name"].ToString(); 
                    _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable.Rows[0]["OA_StockUnitsID"].ToString());
                    _Unit = WorkingDataTable.Rows[0]["Unit"].ToString();
                }
            }
        }
        public int OA_StockUnitsID
        {
            get
            {
                return _OA_StockUnitsID;
            }
            set
            {
                // The id is stored as given whatever the lookup returns, unlike the Unit setter,
                // which resets itself when no id is found.
                _OA_StockUnitsID = value;
                _Unit = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
        }
        public string Unit
        {
            get
            {
                return _Unit;
            }
            set
            {
                _Unit = value;
                // Reverse lookup by unit text. Single quotes are doubled so the value stays inside
                // the N'...' literal. When the resulting id is 0, the text is cleared too, which
                // keeps Unit and OA_StockUnitsID paired.
                _OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "[Unit]=N'" + value.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                if (_OA_StockUnitsID == 0)
                {
                    _Unit = "";
                }
            }
        }

        /// <summary>
        /// Wrapper that reads a list without BOM data into a fresh table. The success flag is not
        /// passed back, so after a failed read the caller receives whatever ListRefresh left in the
        /// table.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ListDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ListDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ListDataTable;
        }
        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "", bool GetRelatedTableInfo = false)
        {
            ActiveDatabase = pActiveDataBase;
            // Slot 0 is always the design list; slot 1 exists only when the related BOM rows are
            // also wanted.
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
            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // ListRefresh replaces this with the permission-filtered string before reading.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            if (GetRelatedTableInfo)
            {
                MySaveDataToDatabaseForList[1].TableName = "ViewOA_ManufacturingDesignBOM";
                MySaveDataToDatabaseForList[1].ID_FieldName = "OA_ManufacturingDesignBOMID";
                // The BOM view is read only and is never written back through this struct.
                MySaveDataToDatabaseForList[1].TableIsNotForUpdate = true;
            }

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String, GetRelatedTableInfo);
        }
        /// <summary>
        /// Can run again after ListFillData to re-read with a new filter or sort, reusing the same
        /// struct array and adapters. GetRelatedTableInfo may be true only if ListFillData
        /// allocated the second slot; otherwise index 1 is out of range.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String, bool GetRelatedTableInfo = false)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // The condition 1=2 matches no rows, so an unreadable view still runs the read but
            // yields an empty list.
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The caller's filter is combined with the user's view permissions into the final
                // WHERE clause.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String, -1);
            }

            if (GetRelatedTableInfo)
            {
                // The BOM rows are limited to the designs in the list through an IN subquery that
                // reuses the list's WHERE clause. The compact-edition path does not name the view;
                // it inlines the view's stored declaration from OA_Views as a derived table with
                // the view's name as alias.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM ("+ ViewDeclaration + ") AS " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                } else
                {
                    MySaveDataToDatabaseForList[1].WHERE_String = "WHERE " + IDFieldName + " IN (SELECT " + IDFieldName + " FROM " + ViewName + " " + MyDORVOTRO_Tools.GlueWHERE(MySaveDataToDatabaseForList[0].WHERE_String) + ")";
                }
                // Ordering by the header id keeps the BOM rows of each design together.
                MySaveDataToDatabaseForList[1].ORDERBY_String = MyDORVOTRO_Tools.GlueORDERBY(IDFieldName);                
            }
            // On failure the error is logged, then the read is repeated with 1=2 and no ordering.
            // This hands the caller an empty result rather than stale rows. The second read's
            // outcome is not checked, and false is returned either way.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int) GalmeBex.ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase((int) GalmeBex.ActionTypeENUM.ActionType_Update, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {

                }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            // ListDataSet is rebuilt only on this path; otherwise it keeps its previous contents.
            if (GetRelatedTableInfo)
            {
                fillAdditionalFields(ref ListDataTable);
            }

            return true;
        }
        /// <summary>
        /// Names the two list tables and adds copies of them to a new DataSet, so later refreshes
        /// do not change ListDataSet. The names are set on the originals before copying, so the
        /// table handed back to the caller is also named "ManufacturingDesign".
        /// </summary>
        private void fillAdditionalFields(ref DataTable ListDataTable)
        {
            ListDataSet = new DataSet();
            WorkingDataTableForList[0].TableName = "ManufacturingDesign";
            WorkingDataTableForList[1].TableName = "ManufacturingDesignBOM";
            ListDataSet.Tables.Add(WorkingDataTableForList[0].Copy());
            ListDataSet.Tables.Add(WorkingDataTableForList[1].Copy());
        }
        public DataSet ListDataSet;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// The adapters are passed by reference to ReadDataFromDatabase and kept between list
        /// refreshes.
        /// </summary>
        private SqlDataAdapter DBSqlDataAdapter = null;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter = null;
        /// <summary>
        /// Three-slot arrays for a single record: the header, the editable BOM and the BOM view.
        /// GetProperties allocates them once and reuses them on every later load.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MeasureMySaveDataToDatabaseForList;
        private DataTable[] MeasureWorkingDataTableForList;
        /// <summary>
        /// Re-reads one record into an existing list table. It uses the DataBase passed in, not the
        /// field, so it does not need a prior load.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        /// <summary>
        /// Loads the record in update mode. It returns false when the view is not readable, when
        /// the read fails, or when a nonzero id matches no row.
        /// </summary>
        public bool Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        /// <summary>
        /// Same steps and result as Get.
        /// </summary>
        public bool GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;

            // Values are cleared before any check, so a failed load leaves the defaults rather
            // than the previous record's values.
            ClearPublicVariables();
            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            }
            // Allocated once; each load overwrites the three struct entries with the current id.
            if (MySaveDataToDatabase == null)
            {
                MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
                WorkingDataTable = new DataTable[3];
            }
            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // All three reads filter on the same header id. For AddNew the id is 0, so the reads
            // match no existing rows.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
            MySaveDataToDatabase[0].ViewForPermission = ViewName;
            MySaveDataToDatabase[1].TableName = "OA_ManufacturingDesignBOM";
            MySaveDataToDatabase[1].ID_FieldName = "OA_ManufacturingDesignBOMID";
            MySaveDataToDatabase[1].ORDERBY_String = "OA_ManufacturingDesignBOMID";
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
            MySaveDataToDatabase[2].TableName = "ViewOA_ManufacturingDesignBOM";
            MySaveDataToDatabase[2].ID_FieldName = "OA_ManufacturingDesignBOMID";
            MySaveDataToDatabase[2].WHERE_String = "WHERE " + IDFieldName + " = " + _ID.ToString();
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;
            // GetHashCode on an enum returns its underlying value, so this passes the action's
            // numeric code.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }
            DataTable_ = WorkingDataTable[0];
            ManufacturingDesignBOMDataTable = WorkingDataTable[1];
            ManufacturingDesignBOMView = WorkingDataTable[2];
            // The view is the table callers edit, so lookups, validation and sequence numbering
            // run on its changes.
            ManufacturingDesignBOMView.ColumnChanging += OnColumnChanging; 
            ManufacturingDesignBOMView.TableNewRow += OnTableNewRow;
            ManufacturingDesignBOMView.RowDeleted += OnRowDeleting;


            // Outside add-new mode, a nonzero id with no header row is a failed load. For example,
            // Get(15) with no row 15 returns false, while an id of 0 with no row still returns
            // true with cleared values.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew && DataTable_.Rows.Count == 0 && _ID != 0)
            {
                return false;
            }
            // Only update mode copies the row into the properties; delete mode keeps the defaults
            // because RealDelete only needs the tables. OA_ItemsID is set before OA_StockUnitsID
            // because the item setter replaces the unit with the item's default, and the stored
            // unit must then override it.
            if (UpdateAction == ActionTypeENUM.ActionType_Update && DataTable_.Rows.Count != 0)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());
                OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_ItemsID"].ToString().Trim());
                OA_StockUnitsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_StockUnitsID"].ToString().Trim());
                Quantity = MyDORVOTRO_Tools.GetDoubleValue(DataTable_.Rows[0]["Quantity"].ToString().Trim(), 8);
                Comment = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["Comment"].ToString());
            }
            return true;
        }
        /// <summary>
        /// Starts a new record: id 0 and add-new mode, so Update later saves with that action code.
        /// </summary>
        public bool AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;

            _ID = 0;

            return GetProperties(GalmeBex.ActionTypeENUM.ActionType_Addnew);
        }
        /// <summary>
        /// _ID is not reset here, so the id chosen by the calling method survives.
        /// </summary>
        private void ClearPublicVariables()
        {
            _OA_ItemsID = 0;
            _OA_StockUnitsID = 0;
            _Unit = "";
            _Code = "";
            _Name = "";
            Quantity = 1;
            Comment = "";
        }
        /// <summary>
        /// Zero ids are written as DBNull rather than 0. The header table needs a row at index 0;
        /// with an empty table the indexer throws.
        /// </summary>
        private void SetProperties()
        {
            if (_OA_ItemsID == 0)
            {
                DataTable_.Rows[0]["OA_ItemsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_ItemsID"] = _OA_ItemsID;
            }
            if (_OA_StockUnitsID == 0)
            {
                DataTable_.Rows[0]["OA_StockUnitsID"] = DBNull.Value;
            }
            else
            {
                DataTable_.Rows[0]["OA_StockUnitsID"] = _OA_StockUnitsID;
            }
            DataTable_.Rows[0]["Quantity"] = Quantity;
            DataTable_.Rows[0]["Comment"] = Comment;
        }
        /// <summary>
        /// Set by DB_BeginTransaction and passed unchanged to the matching commit or rollback.
        /// Update and RealDelete share it.
        /// </summary>
        private bool IsExternalDBTransaction = false;
        /// <summary>
        /// Steps run in order. The properties go into the header row first, because IsActionEnable
        /// is handed that row. Then come the licence check and the BOM mirroring, and only then the
        /// transaction, the save, and a commit or rollback.
        /// </summary>
        public bool Update(bool FillIDsInManufacturingDesignBOM = false)
        {
            SetProperties();
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            Fill_ManufacturingDesignBOMDataTable();

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            // Header and BOM slots are saved in one call; _ID is passed by reference.
            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate");

                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // _ID is re-read from the header row after commit, so an id written there by the save
            // becomes the object's id.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            // Database ids of the BOM rows are matched back by SequenceNumber. For example, if new
            // view rows with numbers 1 and 2 are saved as ids 101 and 102, the view and table rows
            // get 101 and 102. AcceptChanges then marks the view rows unchanged, so a later Update
            // finds them by id instead of adding them again.
            if (FillIDsInManufacturingDesignBOM)
            {
                DataTable WorkingTable = new DataTable();
                MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_ManufacturingDesignBOMID],[SequenceNumber] FROM [OA_ManufacturingDesignBOM] " +
                        "WHERE [" + IDFieldName + "]=" + _ID.ToString(), WorkingTable,
                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                int FoundRow;
                for (int i = 0; i < WorkingTable.Rows.Count; i++)
                {
                    FoundRow = MyDORVOTRO_Tools.FindInDataTable(ManufacturingDesignBOMView, "SequenceNumber", WorkingTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                    if (FoundRow != -1)
                    {
                        // This column is not handled by OnColumnChanging, so setting it triggers
                        // no lookup.
                        ManufacturingDesignBOMView.Rows[FoundRow]["OA_ManufacturingDesignBOMID"] = WorkingTable.Rows[i]["OA_ManufacturingDesignBOMID"];
                    }
                    FoundRow = MyDORVOTRO_Tools.FindInDataTable(ManufacturingDesignBOMDataTable, "SequenceNumber", WorkingTable.Rows[i]["SequenceNumber"].ToString(), 0, false);
                    if (FoundRow != -1)
                    {
                        ManufacturingDesignBOMDataTable.Rows[FoundRow]["OA_ManufacturingDesignBOMID"] = WorkingTable.Rows[i]["OA_ManufacturingDesignBOMID"];
                    }
                }
                ManufacturingDesignBOMView.AcceptChanges();
            }

            return true;
        }
        /// <summary>
        /// The only check is the manufacturing licence. A value of 0 logs a fixed error and blocks
        /// the save.
        /// </summary>
        private bool CheckProperties(GalmeBex.ActionTypeENUM UpdateAction)
        {
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Prefix for save errors. For example, id 15 gives "OA_ManufacturingDesignID=15" plus a
        /// newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }
        /// <summary>
        /// Returns the live view, not a copy, so rows edited here are the ones Update reads.
        /// </summary>
        public DataTable GetDataTableManufacturingDesignBOM()
        {
            return ManufacturingDesignBOMView;
        }
        /// <summary>
        /// Loads in delete mode first, so the header and BOM tables hold the rows that the delete
        /// save receives.
        /// </summary>
        public bool Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }

            return RealDelete();
        }
        /// <summary>
        /// Same permission, licence, transaction and error steps as Update, but without
        /// SetProperties or BOM mirroring.
        /// </summary>
        private bool RealDelete()
        {
            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
            {
                return false;
            }
            if (ActiveDatabase.LicenseManufacturing == 0)
            {
                ActiveDatabase.ErrorAdd(51228, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

            bool Result = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name);
            if (!Result)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "RealDelete", "DORVOTRO_Administrate");

                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return true;
        }
        /// <summary>
        /// Two passes. The first deletes table rows whose id is 0 or no longer appears in the view.
        /// The second walks the non-deleted view rows, finds the table row by id or creates one,
        /// and copies the editable columns, writing DBNull for zero foreign keys. For example, a
        /// view row with id 0 gets a new table row, and id 57 found at index 3 overwrites row 3.
        /// </summary>
        public void Fill_ManufacturingDesignBOMDataTable()
        {
            int j;
            DataRow MyRow;
            for (int i = 0; i < ManufacturingDesignBOMDataTable.Rows.Count; i++)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMDataTable.Rows[i]["OA_ManufacturingDesignBOMID"].ToString()) == 0)
                {
                    ManufacturingDesignBOMDataTable.Rows[i].Delete();
                    continue;
                }
                if (MyDORVOTRO_Tools.FindInDataTable(ManufacturingDesignBOMView, "OA_ManufacturingDesignBOMID", ManufacturingDesignBOMDataTable.Rows[i]["OA_ManufacturingDesignBOMID"].ToString(), 0, false) == -1)
                {
                    ManufacturingDesignBOMDataTable.Rows[i].Delete();
                    continue;
                }
            }
            bool IsNew;
            for (int i = 0; i < ManufacturingDesignBOMView.Rows.Count; i++)
            {
                if (ManufacturingDesignBOMView.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }
                IsNew = false;
                j = -1;
                // Only positive ids are looked up; a view row with id 0 always becomes a new table
                // row.
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["OA_ManufacturingDesignBOMID"].ToString()) > 0)
                {
                    j = MyDORVOTRO_Tools.FindInDataTable(ManufacturingDesignBOMDataTable, "OA_ManufacturingDesignBOMID", ManufacturingDesignBOMView.Rows[i]["OA_ManufacturingDesignBOMID"].ToString(), 0, false);
                }
                if (j == -1)
                {
                    IsNew = true;
                }
                if (IsNew)
                    MyRow = ManufacturingDesignBOMDataTable.NewRow();
                else
                    MyRow = ManufacturingDesignBOMDataTable.Rows[j];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["OA_ItemsID"].ToString()) == 0)
                {
                    MyRow["OA_ItemsID"] = DBNull.Value;
                }
                else
                {
                    MyRow["OA_ItemsID"] = ManufacturingDesignBOMView.Rows[i]["OA_ItemsID"];
                }
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
                {
                    MyRow["OA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    MyRow["OA_StockUnitsID"] = ManufacturingDesignBOMView.Rows[i]["OA_StockUnitsID"];
                }
                MyRow["Quantity"] = ManufacturingDesignBOMView.Rows[i]["Quantity"];

                MyRow["SequenceNumber"] = ManufacturingDesignBOMView.Rows[i]["SequenceNumber"];

                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["OA_CostDriverID"].ToString()) == 0)
                {
                    MyRow["OA_CostDriverID"] = DBNull.Value;
                }
                else
                {
                    MyRow["OA_CostDriverID"] = ManufacturingDesignBOMView.Rows[i]["OA_CostDriverID"];
                }

                // New rows join the table only after all their columns are set.
                if (IsNew == true)
                {
                    ManufacturingDesignBOMDataTable.Rows.Add(MyRow);
                }
            }
        }
        /// <summary>
        /// Re-entry guard. The helpers write other columns of the same row, and each write raises
        /// ColumnChanging again; while this is true, those nested events return at once. For
        /// example, choosing an item writes OA_StockUnitsID, which would otherwise run another unit
        /// lookup.
        /// </summary>
        private bool SecondSetValue = false;
        /// <summary>
        /// Runs before the proposed value is stored, so the row still holds the old value. When a
        /// helper rejects the value, ProposedValue is set back to the current one, which makes the
        /// edit a no-op. Exceptions from the lookups are swallowed, so the proposed value then goes
        /// through unchanged.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            if (SecondSetValue == true)
            {
                return;
            }
            try
            {
                bool CheckResult = false;
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        CheckResult = SetOA_ItemsID(args.ProposedValue.ToString(), args.Row);
                        if (!CheckResult)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_StockUnitsID":
                        CheckResult = SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row);
                        if (!CheckResult)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_CostDriverID":
                        CheckResult = SetOA_CostDriverID(args.ProposedValue.ToString(), args.Row);
                        if (!CheckResult)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch
            {
            }
            // Reached after every path, including a swallowed exception, so the guard never stays
            // set.
            SecondSetValue = false;
        }
        /// <summary>
        /// Fills the code, name, unit and stock unit from the chosen item. It clears a cost driver
        /// that belongs to another item, and it clears all dependent columns when the value is
        /// empty or 0; DBNull arrives here as an empty string. If the item lookup fails, the row's
        /// details stay as they were and the new id is still accepted.
        /// </summary>
        private bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                if (MyItem.GetByID(MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase))
                {
                    CurrentRow["Code"] = MyItem.Code;
                    CurrentRow["Material name"] = MyItem.Name;
                    CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID;
                    CurrentRow["Unit"] = MyItem.Unit;
                    if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostDriverID"].ToString()) != 0)
                    {
                        string OA_ItemsID_of_CostDriver = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_CostDriver", "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostDriverID"].ToString()), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        // Compared as text. For example, if the cost driver's item is "9" and the
                        // new item is "12", the cost driver is cleared.
                        if (OA_ItemsID_of_CostDriver != NewValue)
                        {
                            CurrentRow["OA_CostDriverID"] = 0;
                            CurrentRow["Cost driver"] = "";
                        }
                    }
                }
            }
            else
            {
                CurrentRow["Code"] = "";
                CurrentRow["Material name"] = "";
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["OA_CostDriverID"] = 0;
                CurrentRow["Cost driver"] = "";
            }
            return true;
        }
        /// <summary>
        /// Refreshes the unit text for the proposed unit id, or clears it for an empty value or 0.
        /// Every path accepts the value.
        /// </summary>
        private bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                CurrentRow["Unit"] = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "[OA_StockUnitsID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
            else
            {
                CurrentRow["Unit"] = "";
            }
            return true;
        }
        /// <summary>
        /// A cost driver is accepted only if it belongs to the row's current item, compared as
        /// text. For example, with item 12 and a cost driver of item 9, false is returned and the
        /// edit is reverted. When accepted, its description fills "Cost driver".
        /// </summary>
        private bool SetOA_CostDriverID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            if (NewValue != "" && NewValue != "0")
            {
                string OA_ItemsID_of_CostDriver = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_CostDriver", "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (OA_ItemsID_of_CostDriver != CurrentRow["OA_ItemsID"].ToString())
                {
                    return false;
                }
                CurrentRow["Cost driver"] = MyDORVOTRO_Tools.GetValue("Description", "OA_CostDriver", "[OA_CostDriverID]=" + MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            }
            else
            {
                CurrentRow["Cost driver"] = "";
            }
            return true;
        }
        /// <summary>
        /// TableNewRow fires on NewRow, before the row is added, so the new row is not in the scan.
        /// The largest sequence number among non-deleted rows is found, and one more is assigned.
        /// For example, numbers 1 and 3 plus a deleted row with 5 give 4.
        /// </summary>
        private void OnTableNewRow(object sender, DataTableNewRowEventArgs args)
        {
            int MaxSequenceNumber = 0;
            for (int i = 0; i < ManufacturingDesignBOMView.Rows.Count; i++)
            {
                if (ManufacturingDesignBOMView.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["SequenceNumber"].ToString()) > MaxSequenceNumber)
                {
                    MaxSequenceNumber = MyDORVOTRO_Tools.GetIntValue(ManufacturingDesignBOMView.Rows[i]["SequenceNumber"].ToString());
                }
            }
            args.Row["SequenceNumber"] = MaxSequenceNumber + 1;

            // Links the row to the loaded header. For a design not yet saved, this is 0.
            args.Row["OA_ManufacturingDesignID"] = _ID;
        }

        private void OnRowDeleting(object sender, DataRowChangeEventArgs args)
        {

        }
    }
}
