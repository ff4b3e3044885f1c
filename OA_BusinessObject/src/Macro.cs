/*
 * Loads one macro record from OA_Macros by name and writes it back, holding the macro's lines in
 * the MacroCode table. Get reads the row into a one-element working table. SetProperties then
 * unpacks the row's MacroCode blob, a BinaryFormatter-serialised DataSet, through a binder that
 * admits only a few types, checks any stored password, and copies the lines into MacroCode sorted
 * by SequenceNumber. Update repacks MacroCode, plus an encrypted password table when one applies,
 * into that same working row and saves it inside a transaction. Get must succeed before Update,
 * because Update reuses the working row and save structure that Get builds.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using GalmeBex;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class Macro
    {
        /// <summary>
        /// Both names are used to build the read query and the save structure, so changing them
        /// redirects every read and write.
        /// </summary>
        public string TableName = "OA_Macros";
        public string IDFieldName = "OA_MacrosID";

        /// <summary>
        /// Compared with ActiveDatabase.OwnerApp. When they match, a stored password is not checked
        /// on load and is kept in VisualisationP, so Update can write it back.
        /// </summary>
        public string Visualisation = "";
        public string VisualisationP = "";

        DataBase ActiveDatabase;

        DataSet TMPDataSet = new DataSet();
        DataTable DataTable_ = new DataTable();
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Set to ActionType_Update by Get. Update then uses it for the permission check, the
        /// default-macro check and the save.
        /// </summary>
        public ActionTypeENUM UpdateAction;

        int _ID;
        string _Name;
        public DataTable MacroCode;
        bool IsExternalDBTransaction;
        bool _IsDefault;

        /// <summary>
        /// Both arrays hold one element and are only filled by GetProperties. Until Get has
        /// succeeded they are null, and Update indexes into them.
        /// </summary>
        DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        DataTable[] WorkingDataTable;

        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                // Every NewLine sequence is removed, so a name such as "a" + NewLine + "b" is
                // stored and queried as "ab".
                _Name = value.Replace(Environment.NewLine, "");
            }
        }


        public bool Get(string pName, DataBase pActiveDataBase, string Password = "")
        {
            ActiveDatabase = pActiveDataBase;
            // Goes through the setter, so line breaks are stripped before the name is put into the
            // WHERE clause.
            Name = pName;

            return GetProperties(ActionTypeENUM.ActionType_Update, Password);
        }

        private bool GetProperties(ActionTypeENUM pUpdateAction, string Password = "")
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName))
                return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];

            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Each single quote is doubled, and the N prefix marks a Unicode literal. A name a'b
            // becomes WHERE Name =N'a''b'.
            MySaveDataToDatabase[0].WHERE_String = "WHERE Name =N'" + Name.Replace("'", "''") + "'";

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
                return false;
            }

            if (WorkingDataTable == null)
            {
                CanNotGetPropertyInfo(MySaveDataToDatabase[0].WHERE_String);
                return false;
            }

            // No row means the name is absent or the user cannot read it. Either way the same
            // 51020 error is logged.
            if (WorkingDataTable[0].Rows.Count == 0)
            {
                CanNotGetPropertyInfo(MySaveDataToDatabase[0].WHERE_String);
                return false;
            }

            return SetProperties(Password);
        }

        private void ClearPublicVariables()
        {
        }

        private void CanNotGetPropertyInfo(string WHERE_String)
        {
            ActiveDatabase.ErrorAdd(51020, "", "[" + WHERE_String + "] <T>Record is not in table or user have no permissions to read this record.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
        }

        /// <summary>
        /// Reads the loaded row into the fields, rebuilds MacroCode from the blob, and returns
        /// false only when a password is required and does not match.
        /// </summary>
        private bool SetProperties(string Password = "")
        {
            _ID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0][IDFieldName].ToString());
            Name = WorkingDataTable[0].Rows[0]["Name"].ToString();
            _IsDefault = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[0].Rows[0]["IsDefault"].ToString());

            // Reset here so that a password from an earlier load does not carry over to this
            // record.
            VisualisationP = "";

            // Empties MacroCode before loading. On a password mismatch or a failed unpack, the
            // caller is therefore left with an empty table.
            InitMacroDataTable();

          

            try
            {
                // A NULL MacroCode column stands for a macro with no lines, and MacroCode stays
                // empty.
                if (!DBNull.Value.Equals(WorkingDataTable[0].Rows[0]["MacroCode"]))
                {
                    byte[] dataBuffer = (byte[])WorkingDataTable[0].Rows[0]["MacroCode"];

                    MemoryStream memoryStream = new MemoryStream(dataBuffer);

                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // Deserialisation is limited to the types listed in MacroCodeBinder. Any other
                    // type in the blob throws and lands in the catch below.
                    binaryFormatter.Binder = new MacroCodeBinder();

                    DataSet tmpDataSetFromBinary = new DataSet();

                    tmpDataSetFromBinary = (DataSet)binaryFormatter.Deserialize(memoryStream);

                    // A second table exists only if a password was supplied when the macro was
                    // saved. Its first row holds the encrypted password.
                    if (tmpDataSetFromBinary.Tables.Count > 1)
                    {
                        if (tmpDataSetFromBinary.Tables[1].Rows.Count != 0)
                        {

                            string PasswordP = "";

                            if (!DBNull.Value.Equals(tmpDataSetFromBinary.Tables[1].Rows[0]["Password"]))
                            {
                                PasswordP = MyDORVOTRO_Tools.DecreptPassword((byte[])tmpDataSetFromBinary.Tables[1].Rows[0]["Password"]);
                            }

                            // An empty decrypted password counts as no protection, and the macro
                            // loads for any caller.
                            if (PasswordP != "")
                            {
                                if (Visualisation != ActiveDatabase.OwnerApp)
                                {

                                    // Only callers whose Visualisation differs from OwnerApp reach
                                    // this check. They must pass the exact stored password, or
                                    // error 51215 is logged and nothing is loaded.
                                    if (Password != PasswordP)
                                    {
                                        ActiveDatabase.ErrorAdd(51215, "", "Macro Name=[" + Name + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "Macros");
                                        return false;
                                    }
                                }
                                else
                                {
                                    VisualisationP = PasswordP;
                                }
                            }

                        }
                    }


                    for (int i = 0; i < tmpDataSetFromBinary.Tables[0].Rows.Count; i++)
                    {
                        // Rows.Add() with no values creates a row filled with the column defaults.
                        // CopyDataTableRow then overwrites row i with source row i.
                        MacroCode.Rows.Add();
                        MyDORVOTRO_Tools.CopyDataTableRow(tmpDataSetFromBinary.Tables[0], i, ref MacroCode, i);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, but execution continues: the method still returns true with
                // whatever rows were copied before the exception.
                ActiveDatabase.ErrorAdd(51087, "Macro Name=[" + Name + "]", ex.Message, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "SetProperties", "Macros");
            }

            MacroCode.DefaultView.Sort = "[SequenceNumber]";
            // ToTable creates a new table whose rows are physically in sort order, so sequence
            // numbers 3, 1, 2 come out as 1, 2, 3. MacroCode now refers to that new table, and a
            // reference taken before this point still sees the old one.
            MacroCode = MacroCode.DefaultView.ToTable();

            return true;
        }

        private void InitMacroDataTable()
        {

            if (MacroCode == null)
            {
                MacroCode = new DataTable();
            }

            // The columns are created only once. Every later call, including one on a table
            // produced by ToTable, goes to the clearing branch.
            if (MacroCode.Columns.Count == 0)
            {
                MacroCode.Columns.Add("Variable", typeof(string));
                MacroCode.Columns.Add("Command line", typeof(string));
                MacroCode.Columns.Add("Comment", typeof(string));
                MacroCode.Columns.Add("Result", typeof(string));
                MacroCode.Columns.Add("ID", typeof(Int32));
                MacroCode.Columns.Add("ParentID", typeof(Int32));
                MacroCode.Columns.Add("Level", typeof(Int32));
                MacroCode.Columns.Add("SequenceNumber", typeof(Int32));
                MacroCode.Columns.Add("MacroCodeType", typeof(Int32));
                MacroCode.Columns.Add("Breakpoint", typeof(bool));
                MacroCode.Columns.Add("Stream", typeof(byte[]));
                MacroCode.Columns.Add("BookmarkID", typeof(Int32));

                MacroCode.Columns["Variable"].DefaultValue = "";
                MacroCode.Columns["Command line"].DefaultValue = "";
                MacroCode.Columns["Comment"].DefaultValue = "";
                MacroCode.Columns["Result"].DefaultValue = "";
                // These defaults fill each row added with Rows.Add() in SetProperties before its
                // values are copied in.
                MacroCode.Columns["ID"].DefaultValue = 1;
                MacroCode.Columns["ParentID"].DefaultValue = 0;
                MacroCode.Columns["Level"].DefaultValue = 0;
                MacroCode.Columns["SequenceNumber"].DefaultValue = 0;
                MacroCode.Columns["MacroCodeType"].DefaultValue = 0;
                MacroCode.Columns["Breakpoint"].DefaultValue = false;
                MacroCode.Columns["Stream"].DefaultValue = null;
                MacroCode.Columns["BookmarkID"].DefaultValue = null;
            }
            else
            {
                // Deleting from the end keeps the indexes of the remaining rows valid.
                // AcceptChanges then removes deleted rows that were unchanged, so the count
                // reaches zero.
                for (int i = MacroCode.Rows.Count - 1; i >= 0; i--) //clear table
                {
                    MacroCode.Rows[i].Delete();
                }
                MacroCode.AcceptChanges();
            }
        }

        public bool Update(string Password = "")
        {
            if (!GetProperties(Password)) return false;

            //Check permissions
            if (!ActiveDatabase.IsActionEnable(UpdateAction, "", TableName, DataTable_))
                return false;

            if (!CheckProperties(UpdateAction))
                return false;

            // IsExternalDBTransaction is filled by this call and passed unchanged to the rollback
            // and commit calls, so those match how the transaction was begun.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // The action enum is passed as a number through GetHashCode, both here and to the save
            // call.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Name", MySaveDataToDatabase, WorkingDataTable,
                ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "DBUpdateAction", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

            // Re-read after the save so that ID reflects the key stored in the working row.
            _ID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[0].Rows[0][IDFieldName].ToString());

            return true;
        }

        private string RecordVisualizer()
        {
            // Gives a prefix such as OA_MacrosID=7 [name], followed by a newline, for error
            // messages.
            return IDFieldName + "=" + _ID + " [" + Name + "]\n";
        }

        /// <summary>
        /// Packs MacroCode into the working row's MacroCode column. It uses the same two-table
        /// layout that SetProperties unpacks.
        /// </summary>
        private bool GetProperties(string Password = "")
        {
            // A DataTable can belong to only one DataSet. Clearing first detaches MacroCode from a
            // previous Update, so adding it again does not throw.
            if (TMPDataSet.Tables.Count != 0) TMPDataSet.Tables.Clear();

            TMPDataSet.Tables.Add(MacroCode);

            string PasswordP = "";

            if (Visualisation == ActiveDatabase.OwnerApp && VisualisationP != "")
            {
                PasswordP = VisualisationP;
            }

            // A non-blank argument overrides the retained password. If both are empty, only one
            // table is written, so the saved macro later loads without any password check.
            if (Password.Trim() != "")
            {
                PasswordP = Password;
            }



            if (PasswordP != "")
            {
                DataTable dttmp = new DataTable();
                dttmp.Columns.Add("Password", typeof(byte[]));
                byte[] encryptText = MyDORVOTRO_Tools.EncreptPassword(PasswordP);
                // A non-zero ErrorNumber is logged with a 128-character limit message. ClearError
                // then resets it, so later reads of ErrorNumber do not see this failure.
                if (MyDORVOTRO_Tools.ErrorNumber != 0)
                {
                    ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", "Maximum 128 char!", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "GetProperties", "DorvotroAccountingDemo");
                    MyDORVOTRO_Tools.ClearError();
                    return false;
                }
                dttmp.Rows.Add(encryptText);
                dttmp.AcceptChanges();
                TMPDataSet.Tables.Add(dttmp);
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryFormatter binaryFormatter = new BinaryFormatter();

            binaryFormatter.Serialize(memoryStream, TMPDataSet);

            byte[] dataBuffer = memoryStream.ToArray();
            // The blob is written only to the in-memory working row. Nothing reaches the database
            // until Update saves it.
            WorkingDataTable[0].Rows[0]["MacroCode"] = dataBuffer;

            return true;
        }

        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // A default macro can be changed only when EnableProgramming is on. Otherwise error
            // 51219 is logged and Update stops before any transaction begins.
            if (!MyDORVOTRO_Tools.EnableProgramming && IsDefault)
            {
                ActiveDatabase.ErrorAdd(51219, "", "For change macro, make a copy (use export/import) and change in duplicate macro.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Macros");
                return false;
            }

            return true;
        }

        public int ID
        {
            get
            {
                return _ID;
            }
        }

        public bool IsDefault
        {
            get
            {
                return _IsDefault;
            }
        }

        /// <summary>
        /// Lets stored macro code bring back only the data set that Update writes, with the two
        /// types the data set stores beside it; any other type is refused.
        /// </summary>
        sealed class MacroCodeBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Matching uses the full type name only, and the assembly name is ignored. A
                // stored "System.Data.DataSet" therefore resolves to the local DataSet type.
                foreach (Type type in new[] { typeof(DataSet), typeof(SerializationFormat), typeof(Version) })
                    if (type.FullName == typeName) return type;
                throw new System.Runtime.Serialization.SerializationException(typeName);
            }
        }
    }

}
