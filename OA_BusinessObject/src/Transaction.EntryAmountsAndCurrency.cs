/*
 * Validates and applies single-field edits to one entry row of a transaction: the cost unit by id
 * or by name, the debit and credit amounts, the currency by code or by id, the fixed-rate flag,
 * the two rates and the debit and credit equivalents in both register currencies. Each setter
 * receives the new value as a string and the DataRow being edited. It raises the shared
 * SecondSetValue flag, checks the license type and related columns of the same row, and on
 * rejection usually logs through ActiveDatabase.ErrorAdd and returns false. Otherwise it rewrites
 * the dependent columns, keeping equivalent = amount × rate rounded to 8 decimals and keeping the
 * debit and credit sides mutually exclusive. The currency setters share RealSetCurrenciesID, which
 * derives rates from the CurrencyList table, and most amount and equivalent setters finish by
 * calling SetReverseEntry.
 */
namespace OA_BusinessObject
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlServerCe;
	using System.Reflection;
	using System.Xml.Schema;
	using System.Xml.Serialization;

	using GalmeBex;

	public partial class Transaction 
	{
		#region Setters

		/// <summary>
		/// Sets the cost unit of an entry by id. A blank or "0" value falls back to the database
		/// default cost unit, and single-currency and dual-register licenses accept only that
		/// default. The entry must have a cost centre, and the id must resolve to a name in
		/// OA_CostUnit; that name is written into the "Cost unit" column. Any rejection logs an
		/// error and returns false.
		/// </summary>
		private bool SetOA_CostUnitID(string NewValue, DataRow CurrentRow)
		{
			// Raised before any validation, so the flag is set even when this setter later rejects
			// the value.
			SecondSetValue = true;

			// After this replacement the later checks always see a concrete id. As a result, a
			// blank input still requires a cost centre in CheckCostCentreForCostUnit unless the
			// default id is itself 0.
			if(NewValue.Trim() == "" || NewValue == "0")
			{
				NewValue = ActiveDatabase.OA_CostUnitID.ToString();
			}

			if(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency || ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
			{
				if(MyDORVOTRO_Tools.GetIntValue(NewValue) != ActiveDatabase.OA_CostUnitID)
				{
					// The error number depends on which of the two restricted license types is
					// active. The message includes the only allowed id.
					ActiveDatabase.ErrorAdd(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency?51192:51193, "", "<T>You can use only first cost unit.</T>[" + ActiveDatabase.OA_CostUnitID.ToString() + "]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetOA_CostUnitID", "DORVOTRO_Accounting");
					return false;
				}
			}

			if(!CheckCostCentreForCostUnit(NewValue, CurrentRow))
			{
				return false;
			}

			int CostUnitID;
			// The parse result is not checked. If NewValue is not an integer, CostUnitID stays 0
			// and the lookup below runs for id 0.
			int.TryParse(NewValue, out CostUnitID);

			string OA_CostUnit = "";
			OA_CostUnit = MyDORVOTRO_Tools.GetValue("Name", "OA_CostUnit", "OA_CostUnitID = " + CostUnitID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			// An empty lookup result is treated as a record that is missing or not readable by the
			// user.
			if(OA_CostUnit == "")
			{
				ActiveDatabase.ErrorAdd(51054, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetOA_CostUnitID", "DORVOTRO_Accounting");
				return false;
			}

			// Only the display name column is written here; the OA_CostUnitID column of the row is
			// not touched by this method.
			CurrentRow["Cost unit"] = OA_CostUnit;
			
			return true;
		}
		
		/// <summary>
		/// Name-based counterpart of SetOA_CostUnitID. A blank name falls back to the register cost
		/// unit name, and without the managerial accounting license only that name is accepted. The
		/// cost centre rule is checked next, and the name is then resolved to an id, which is
		/// stored in OA_CostUnitID. The "Cost unit" column itself is not written here.
		/// </summary>
		private bool SetCostUnit(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;

			if(NewValue.Trim() == "")
			{
				NewValue = ActiveDatabase.RegisterCostUnit;
			}

			// This rejection logs no error. For example, with LicenseManagerialAccounting 0 and
			// any name other than RegisterCostUnit, the method returns false silently.
			if(ActiveDatabase.LicenseManagerialAccounting == 0 && NewValue != ActiveDatabase.RegisterCostUnit)
			{
				return false;
			}

			// A name passes this check without a cost centre only when it is "0" or empty. Since a
			// blank was already replaced above, an empty name reaches it only if RegisterCostUnit
			// is empty.
			if(!CheckCostCentreForCostUnit(NewValue, CurrentRow))
			{
				return false;
			}

			string OA_CostUnitID = "";
			// Single quotes are doubled and the literal is prefixed with N, so a name containing
			// an apostrophe is matched literally as Unicode text.
			OA_CostUnitID = MyDORVOTRO_Tools.GetValue("OA_CostUnitID", "OA_CostUnit", "Name =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
			if(OA_CostUnitID == "")
			{
				ActiveDatabase.ErrorAdd(51055, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetCostUnit", "DORVOTRO_Accounting");
				return false;
			}
			// The looked-up value is parsed to int before it is stored, so the id column holds a
			// number rather than text.
			CurrentRow["OA_CostUnitID"] = int.Parse(OA_CostUnitID);
			
			return true;
		}

		/// <summary>
		/// Enforces that a cost unit needs a cost centre on the same row. Values "0" and "" always
		/// pass; any other value requires a nonzero OA_CostCentreID. A cost centre must therefore
		/// be set on the row before a real cost unit is assigned.
		/// </summary>
		private bool CheckCostCentreForCostUnit(string NewValue, DataRow CurrentRow)
		{
			if(NewValue == "0" || NewValue == "")
			{
				return true;
			}
			if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString()) == 0)
			{
				ActiveDatabase.ErrorAdd(51030, "", "<T>Cost unit maintenance requires cost centre.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "CheckCostCentreForCostUnit", "DORVOTRO_Accounting");
				return false;
			}
			
			return true;
		}

		private bool CheckMinusValue(double Value, string ErroSource, DataRow CurrentRow)
		{
			return true;

		}

		/// <summary>
		/// Applies a new debit amount to the dependent columns; the "Debit amount" column itself is
		/// not written by this method. A zero debit only clears the debit equivalents, and only if
		/// the stored debit was nonzero. A nonzero debit is refused while the row has credit stock.
		/// Otherwise the whole credit side is zeroed, and the debit equivalents are recomputed from
		/// Rate and Rate2 before the reverse-entry flag is refreshed.
		/// </summary>
		private bool SetDebitAmount(string NewValue, DataRow CurrentRow)
		{
			
			SecondSetValue = true;

			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckMinusValue(Value, "SetDebitAmount", CurrentRow))
			{
				return false;
			}
			
			if(Value == 0)
			{
				// If the stored debit was already 0, the equivalents are left as they are, so
				// values entered directly into the equivalent columns survive a zero debit.
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) != 0)
				{
					CurrentRow["Debit equivalent"] = 0;
					CurrentRow["Debit equivalent2"] = 0;
				}
				SetReverseEntry(CurrentRow);
				return true;
			}

			if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString()) != 0)
			{
				ActiveDatabase.ErrorAdd(51057, "", "<T>You can not set debit value if field [Credit stock] is not empty.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetDebitAmount", "DORVOTRO_Accounting");
				return false;
			}
			
			// Debit and credit are exclusive on one entry, so a nonzero debit zeroes the whole
			// credit side, including both equivalents.
			CurrentRow["Credit amount"] = 0;
			CurrentRow["Credit equivalent"] = 0;
			CurrentRow["Credit equivalent2"] = 0;

			// The condition is equivalent to "not (rate fixed and main entry)". Equivalents are
			// recomputed for floating rates and for fixed-rate entries that are not the main
			// entry; a fixed-rate main entry keeps its existing debit equivalents.
			if(!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()) || MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()) && !MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Main entry"].ToString()))
			{
				// A zero rate skips the update instead of writing 0, so any existing equivalent
				// stays unchanged.
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()) != 0)
				{
					// Example: debit 100 at Rate 1.95583 gives a Debit equivalent of 195.583,
					// rounded to 8 decimals.
					CurrentRow["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewValue) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
					
				}
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()) != 0)
				{
					CurrentRow["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewValue) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);
				}
			}
			
			SetReverseEntry(CurrentRow);
			
			return true;
		}

		/// <summary>
		/// Recomputes the reverse-entry flag from the first-register equivalents only. It becomes 1
		/// when either "Debit equivalent" or "Credit equivalent" is negative; for example, a Debit
		/// equivalent of -50 gives 1. The second-register equivalents are not consulted.
		/// </summary>
		private void SetReverseEntry(DataRow CurrentRow)
		{
			CurrentRow["Is reverse entry"] = 0;
			if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString()) < 0 || MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString()) < 0)
			{
				CurrentRow["Is reverse entry"] = 1;
			}
			
		}

		/// <summary>
		/// Credit-side mirror of SetDebitAmount; the "Credit amount" column itself is not written
		/// here. Instead of the credit stock check, it refuses a nonzero credit on item accounts
		/// whose credit value the error text says the system calculates.
		/// </summary>
		private bool SetCreditAmount(string NewValue, DataRow CurrentRow)
		{
			
			SecondSetValue = true;

			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckMinusValue(Value, "SetCreditAmount", CurrentRow))
			{
				return false;
			}
			
			if(Value == 0)
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) != 0)
				{
					CurrentRow["Credit equivalent"] = 0;
					CurrentRow["Credit equivalent2"] = 0;
				}
				SetReverseEntry(CurrentRow);
				return true;
			}

			// The rule applies when the row has an item, amount calculation type 0, a write-off
			// method above 0, and is not already flagged as a reverse entry. The flag read here is
			// the value from before this edit, since SetReverseEntry runs later.
			if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) != 0 && MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == 0 && MyDORVOTRO_Tools.GetIntValue(CurrentRow["Account writeOff method"].ToString()) > 0 && !MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is reverse entry"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["Debit stock"].ToString()) != 0 || MyDORVOTRO_Tools.GetIntValue(CurrentRow["Credit stock"].ToString()) != 0)
				{
					string AccountWriteOffMethod = "";
					// Turns the stored write-off code 0–3 into the matching enum name wrapped in
					// <T> tags for the message. Any other code leaves the label empty.
					switch(CurrentRow["Account writeOff method"].ToString())
					{
						case "0":
							AccountWriteOffMethod = "<T>" + AccountWriteOffMethodENUM.None.ToString() + "</T>";
							break;
						case "1":
							AccountWriteOffMethod = "<T>" + AccountWriteOffMethodENUM.FIFO.ToString()+ "</T>";
							break;
						case "2":
							AccountWriteOffMethod = "<T>" + AccountWriteOffMethodENUM.LIFO.ToString()+ "</T>";
							break;
						case "3":
							AccountWriteOffMethod = "<T>" + AccountWriteOffMethodENUM.Avarage.ToString()+ "</T>";
							break;
					}

					// AmountCalculationType[0] is used because the condition above only lets
					// calculation type 0 reach this point.
					ActiveDatabase.ErrorAdd(51139, "", "<T>You can not set credit value for item account if field</T> [<T>Amount calculation type</T>] = [<T>" + MyTools.AmountCalculationType[0] + "</T>].\n<T>This value will be calculated by system.</T>\n<T>Write-off method</T> [" + AccountWriteOffMethod + "]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetCreditAmount", "DORVOTRO_Accounting");
					return false;
				}
			}

			CurrentRow["Debit amount"] = 0;
			CurrentRow["Debit equivalent"] = 0;
			CurrentRow["Debit equivalent2"] = 0;

			if(!MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()) || MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()) && !MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Main entry"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()) != 0)
				{
					CurrentRow["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewValue) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
				}
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()) != 0)
				{
					CurrentRow["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(NewValue) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);
				}
			}
			SetReverseEntry(CurrentRow);
			
			return true;
		}
		
		/// <summary>
		/// License gate for the equivalent setters. It returns false under a single-currency
		/// license, and those setters then reject without logging an error.
		/// </summary>
		private bool SingleCurrencyLicenseAnalizer(DataRow CurrentRow, string PropertyName)
		{
			if(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Second gate, used only by the second-register equivalent setters. Those setters
		/// therefore need a license that is neither single-currency nor dual-register.
		/// </summary>
		private bool MultyCurrencyLicenseAnalizer(DataRow CurrentRow, string PropertyName)
		{
			if(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_DualRegisterCurrency)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets the entry currency by its code. An empty or "0" code is refused silently, and under
		/// a single-currency license only the register currency code is accepted. The code must
		/// then exist in CurrencyList, whose row index is passed to RealSetCurrenciesID.
		/// </summary>
		private bool SetCurrency(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;

			if(NewValue == "0" || NewValue == "")
			{
				return false;
			}

			if(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency && NewValue != ActiveDatabase.RegisterCurrency)
			{
				return false;
			}

			int Row = MyDORVOTRO_Tools.FindInDataTable(CurrencyList, "Currency", NewValue, 0);
			// FindInDataTable signals "not found" with -1, which is the only case reported as an
			// error here.
			if(Row == -1)
			{
				ActiveDatabase.ErrorAdd(51058, "", NewValue + " <T>Record is not in table or user have no permissions to read this record..</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetCurrency", "DORVOTRO_Accounting");
				return false;
			}

			RealSetCurrenciesID(Row, CurrentRow);

			return true;
		}

		/// <summary>
		/// Validates a change of the fixed-rate flag; the flag column itself is not written by this
		/// method. Setting it to exactly "True" is always accepted. Any other value is checked
		/// against item accounts with a write-off method.
		/// </summary>
		private bool SetIsRateFixed(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;

			if(NewValue == "True")
			{
				return true;
			}
			

			if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) > 0 && MyDORVOTRO_Tools.GetIntValue(CurrentRow["Account writeOff method"].ToString()) > 0)
			{
				// Because && binds tighter than ||, this is two alternatives. Example: OA_ItemsID
				// 5, write-off method 1, calculation type 0 and credit stock 3 is rejected;
				// calculation type 1 is rejected whenever debit stock is nonzero.
				if(MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == 0 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit stock"].ToString()) > 0 || MyDORVOTRO_Tools.GetIntValue(CurrentRow["Amount calculation type"].ToString()) == 1 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString()) != 0)
				{
					string [] AccountWriteOffMethod = new string [4];

					AccountWriteOffMethod[0] = AccountWriteOffMethodENUM.None.ToString();
					AccountWriteOffMethod[1] = AccountWriteOffMethodENUM.FIFO.ToString();
					AccountWriteOffMethod[2] = AccountWriteOffMethodENUM.LIFO.ToString();
					AccountWriteOffMethod[3] = AccountWriteOffMethodENUM.Avarage.ToString();

					// The stored codes index the four method names built above and the
					// MyTools.AmountCalculationType list.
					ActiveDatabase.ErrorAdd(51135, "", "<T>Account writeOff method</T>[<T>" + AccountWriteOffMethod[int.Parse(CurrentRow["Account writeOff method"].ToString())] + "</T>] \n<T>Amount calculation type</T>[<T>" + MyTools.AmountCalculationType[int.Parse(CurrentRow["Amount calculation type"].ToString())] + "</T>]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetIsRateFixed", "DORVOTRO_Accounting");
					return false;
				}
			}
			
			return true;	
		}


		/// <summary>
		/// Sets the entry currency by id. Unlike SetCurrency, an empty or "0" id logs an error
		/// instead of failing silently. The id must exist in CurrencyList, and the single-currency
		/// license check runs only after that lookup; its rejection is also silent.
		/// </summary>
		private bool SetOA_CurrenciesID(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;
			if(NewValue == "0" || NewValue == "")
			{
				ActiveDatabase.ErrorAdd(51026, "", TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetOA_CurrenciesID", "DORVOTRO_Accounting");
				return false;
			}

			int Row = MyDORVOTRO_Tools.FindInDataTable(CurrencyList, "OA_CurrenciesID", NewValue, 0);
			if(Row == -1)
			{
				ActiveDatabase.ErrorAdd(51059, "", NewValue + " <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName( System.Reflection.Assembly.GetExecutingAssembly().Location),  GetType().Name, "SetOA_CurrenciesID", "DORVOTRO_Accounting");
				return false;
			}

			if(ActiveDatabase.LicenseType == LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency && int.Parse(NewValue) != ActiveDatabase.RegisterCurrenciesID)
			{
				return false;
			}

			RealSetCurrenciesID(Row, CurrentRow);

			return  true;
		}

		/// <summary>
		/// Copies the currency code and id from the given CurrencyList row into the entry. When the
		/// rate is not fixed (the column text is not "True"), it also derives Rate and Rate2 per
		/// single unit and recomputes all four equivalents. With a fixed rate, only the code and id
		/// change, and the rates and equivalents are kept.
		/// </summary>
		private void RealSetCurrenciesID(int CurrencyListRowIndex, DataRow CurrentRow)
		{
			CurrentRow["Currency"] = CurrencyList.Rows[CurrencyListRowIndex]["Currency"];
			CurrentRow["OA_CurrenciesID"] = CurrencyList.Rows[CurrencyListRowIndex]["OA_CurrenciesID"];

			if(CurrentRow["Is rate fixed"].ToString() != "True")
			{
				// The register currencies are read from row 0 of ParametersView, so that table
				// must hold at least one row. The register currency itself always gets a rate of
				// 1.
				if(CurrentRow["OA_CurrenciesID"].ToString() == ParametersView.Rows[0]["RegisterCurrenciesID"].ToString())
				{
					CurrentRow["Rate"] = 1;
				}
				else
				{
					// Rates in the list are quoted per NumberOfUnits. Example: Rate 25.5 with
					// NumberOfUnits 100 gives 0.255 per unit; a NumberOfUnits of 0 means the rate
					// is used as is.
					if(MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["NumberOfUnits"].ToString()) != 0)
					{
						CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["Rate"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["NumberOfUnits"].ToString());
					}
					else
					{
						CurrentRow["Rate"] = MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["Rate"].ToString());
					}
				}

				if(CurrentRow["OA_CurrenciesID"].ToString() == ParametersView.Rows[0]["RegisterCurrenciesID2"].ToString())
				{
					CurrentRow["Rate2"] = 1;
				}
				else
				{
					if(MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["NumberOfUnits2"].ToString()) != 0)
					{
						CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["Rate2"].ToString()) / MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["NumberOfUnits2"].ToString());
					}
					else
					{
						CurrentRow["Rate2"] = MyDORVOTRO_Tools.GetDoubleValue(CurrencyList.Rows[CurrencyListRowIndex]["Rate2"].ToString());
					}
				}
					
				// All four equivalents are recomputed from the current amounts, so the zero side
				// of the entry ends up at 0. Example: debit 200 at Rate 0.255 gives 51.
				CurrentRow["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
				CurrentRow["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
				CurrentRow["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);
				CurrentRow["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);

			}
		}

		/// <summary>
		/// Applies a new first-register rate; the "Rate" column itself is not written here. It
		/// recomputes the first-register equivalents, then derives Rate2 by chaining through the
		/// register currency's Rate2 from CurrencyList. If the entry is already in the second
		/// register currency, Rate2 is set to 1 instead. Finally the second-register equivalents
		/// are recomputed.
		/// </summary>
		private bool SetRate(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), "SetRate", CurrentRow))
			{
				return false;
			}

			CurrentRow["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(NewValue), 8);
			CurrentRow["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(NewValue), 8);

			double NewRate2;
			if(CurrentRow["OA_CurrenciesID"].ToString() != ActiveDatabase.RegisterCurrenciesID2.ToString())
			{
				// Example: a new rate of 2 with a register-currency Rate2 of 0.5 gives Rate2 =
				// 1.0. A debit of 100 then has equivalents of 200 and 100.
				NewRate2 = MyDORVOTRO_Tools.GetDoubleValue(NewValue) * Rate2IfRateIsFixed();
			}
			else
			{
				NewRate2 = 1;
			}
			CurrentRow["Rate2"] = NewRate2;

			CurrentRow["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * NewRate2, 8);
			CurrentRow["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * NewRate2, 8);

			return true;	
		}

		/// <summary>
		/// Looks up the Rate2 value of the first register currency in CurrencyList and converts it
		/// to double for SetRate.
		/// </summary>
		private double Rate2IfRateIsFixed()
		{
			return MyDORVOTRO_Tools.GetDoubleValue(MyDORVOTRO_Tools.GetValueFromDataTable(CurrencyList, "Rate2", "OA_CurrenciesID", ActiveDatabase.RegisterCurrenciesID.ToString(), 0));
		}

		/// <summary>
		/// Applies a new second-register rate to the second-register equivalents only. Rate and the
		/// first-register equivalents stay unchanged, and the "Rate2" column is not written here.
		/// </summary>
		private bool SetRate2(string NewValue, DataRow CurrentRow)
		{
			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), "SetRate2", CurrentRow))
			{
				return false;
			}

			CurrentRow["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(NewValue), 8);
			CurrentRow["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(NewValue), 8);

			return true;	
		}

		/// <summary>
		/// Applies an edited first-register debit equivalent; the column itself is not written
		/// here. With a fixed rate, the equivalent drives the amount; with a floating rate, it
		/// drives the rate. In both cases an existing nonzero debit amount is required. Example:
		/// fixed Rate 2 and debit 50 with a new equivalent of 120 gives debit 60; with a floating
		/// rate, the same inputs give Rate 2.4.
		/// </summary>
		private bool SetDebitequivalent(string NewValue, DataRow CurrentRow)
		{
			if(!SingleCurrencyLicenseAnalizer(CurrentRow, "SetDebitequivalent"))
			{
				return false;
			}

			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent"].ToString()), "SetDebitequivalent", CurrentRow))
			{
				return false;
			}

			if(!CheckMinusValue(Value, "SetDebitequivalent", CurrentRow))
			{
				return false;
			}

			// Only a nonzero value clears the opposite side; entering 0 leaves the credit
			// equivalent untouched.
			if(Value != 0)
			{
				CurrentRow["Credit equivalent"] = 0;	
			}

			if(MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()) != 0)
				{
					// The recalculated amount is not rounded. The second-register debit equivalent
					// is then rebuilt from it, and the credit equivalent2 is zeroed.
					CurrentRow["Debit amount"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString());
					CurrentRow["Credit equivalent2"] = 0;	
					CurrentRow["Debit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);
				}
			}
			else
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) != 0)
				{
					CurrentRow["Rate"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString());
				}
			}
			SetReverseEntry(CurrentRow);
			return true;	
		}

		/// <summary>
		/// Credit-side mirror of SetDebitequivalent. Under a fixed rate it recalculates the credit
		/// amount as Value / Rate; under a floating rate it recalculates Rate as Value / credit
		/// amount. Each of these applies only when the existing credit amount is nonzero.
		/// </summary>
		private bool SetCreditEquivalent(string NewValue, DataRow CurrentRow)
		{
			if(!SingleCurrencyLicenseAnalizer(CurrentRow, "SetCreditEquivalent"))
			{
				return false;
			}
			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);
			
			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent"].ToString()), "SetCreditEquivalent", CurrentRow))
			{
				return false;
			}

			if(!CheckMinusValue(Value, "SetCreditEquivalent", CurrentRow))
			{
				return false;
			}

			if(Value != 0)
			{
				CurrentRow["Debit equivalent"] = 0;	
			}

			if(MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()) != 0)
				{
					CurrentRow["Credit amount"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString());
					CurrentRow["Debit equivalent2"] = 0;	
					CurrentRow["Credit equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()), 8);
				}
			}
			else
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) != 0)
				{
					CurrentRow["Rate"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString());
				}
			}
			SetReverseEntry(CurrentRow);
			return true;	
		}

		/// <summary>
		/// Second-register counterpart of SetDebitequivalent, using Rate2. With a fixed rate, the
		/// debit amount becomes Value / Rate2 and the first-register debit equivalent is rebuilt
		/// from Rate. With a floating rate, Rate2 becomes Value / debit amount. It passes only when
		/// both license gates return true.
		/// </summary>
		private bool SetDebitequivalent2(string NewValue, DataRow CurrentRow)
		{
			if(!SingleCurrencyLicenseAnalizer(CurrentRow, "SetDebitequivalent2"))
			{
				return false;
			}
			if(!MultyCurrencyLicenseAnalizer(CurrentRow, "SetDebitequivalent2"))
			{
				return false;
			}
			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);
			
			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit equivalent2"].ToString()), "SetDebitequivalent2", CurrentRow))
			{
				return false;
			}
			
			if(!CheckMinusValue(Value, "SetDebitequivalent2", CurrentRow))
			{
				return false;
			}

			if(Value != 0)
			{
				CurrentRow["Credit equivalent2"] = 0;	
			}

			if(MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()) != 0)
				{
					CurrentRow["Debit amount"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString());
					CurrentRow["Credit equivalent"] = 0;	
					CurrentRow["Debit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
				}
			}
			else
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString()) != 0)
				{
					CurrentRow["Rate2"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit amount"].ToString());
				}
			}
			
			return true;	
		}

		/// <summary>
		/// Second-register credit mirror. With a fixed rate, the credit amount becomes Value /
		/// Rate2 and the credit equivalent is rebuilt from Rate, while the first-register debit
		/// equivalent is zeroed. With a floating rate, Rate2 becomes Value / credit amount.
		/// </summary>
		private bool SetCreditEquivalent2(string NewValue, DataRow CurrentRow)
		{
			if(!SingleCurrencyLicenseAnalizer(CurrentRow, "SetCreditEquivalent2"))
			{
				return false;
			}
			if(!MultyCurrencyLicenseAnalizer(CurrentRow, "SetCreditEquivalent2"))
			{
				return false;
			}
			SecondSetValue = true;
				
			double Value = MyDORVOTRO_Tools.GetDoubleValue(NewValue);

			if(!CheckIsRateFix(Value, MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit equivalent2"].ToString()), "SetCreditEquivalent2", CurrentRow))
			{
				return false;
			}

			// The opposite second-register equivalent is cleared only for a nonzero value, and
			// this happens before the minus-value check runs.
			if(Value != 0)
			{
				CurrentRow["Debit equivalent2"] = 0;	
			}

			if(!CheckMinusValue(Value, "SetCreditEquivalent2", CurrentRow))
			{
				return false;
			}
			
			if(MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Is rate fixed"].ToString()))
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) != 0 && MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString()) != 0)
				{
					CurrentRow["Credit amount"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate2"].ToString());
					CurrentRow["Debit equivalent"] = 0;	
					CurrentRow["Credit equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Rate"].ToString()), 8);
				}
			}
			else
			{
				if(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString()) != 0)
				{
					CurrentRow["Rate2"] = Value/MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit amount"].ToString());
				}
			}
			
			return true;	
		}
		#endregion

		#region Checkers

		private bool CheckIsRateFix(double NewwValue, double OldValue, string ErroSource, DataRow CurrentRow, bool IsRateFiltedChecker = false)
		{
			return true;
		}

		#endregion
	
	}
}
