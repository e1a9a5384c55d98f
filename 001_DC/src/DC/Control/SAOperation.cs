/*
 * Holds one operation: its id, name, info text, the request and response field lists with each
 * field marked absent, optional or mandatory, and the request field values keyed by field number.
 * Unpack and Pack move this between an OPERATION XML element and the object. Field lists are
 * stored as comma-separated text such as "4M,7O,9" through ParseFields and PackFields.
 * CreateXmlStringForService turns the field values into a request document, and
 * CreateFromXmlResponseString builds a new instance whose field values come from a response
 * document; Copy merges one instance's non-empty values into another.
 */
namespace DC.Control
{
	using System;
	using System.Text;
	using System.Xml;
	using System.Diagnostics;
	using System.Collections.Generic;
	using DC.Shared.Enums;

	/// <summary>
	/// Operation description with its fields and field values.
	/// </summary>
	internal class SAOperation
	{
		private const string NODE_ROOT = "OPERATION";
		private const string NODE_ID = "ID";
		private const string NODE_NAME = "NAME";
		private const string NODE_FIELDS = "FIELDS";
		private const string NODE_FIELDSRESP = "FIELDSRESP";
		private const string NODE_INFO = "INFO";

		/// <summary>
		/// Each field value is stored in its own element named by this prefix plus the field
		/// number, so field 4 becomes FLDVAL4.
		/// </summary>
		private const string NODE_FIELDSVAL_BASE = "FLDVAL";

		/// <summary>
		/// Absent marks a listed field with no M or O flag; it is still a key in the field list.
		/// </summary>
		public enum fieldType { Absent, Optional, Mandatory }

		/// <summary>
		/// Field identifiers: the SA field number of each ISAPacket property, as DualConnector sends it.
		/// </summary>
		public enum E_FieldID
		{
			/// <summary>
			/// Each member takes its value from ESAPacket, so these numbers always match the
			/// packet's field numbers.
			/// </summary>
			ID_AMOUNT = (int)ESAPacket.Amount,
			ID_ADDITIONAL_AMOUNT = (int)ESAPacket.AdditionalAmount,
			ID_CURRENCY = (int)ESAPacket.CurrencyCode,
			ID_DATE_TIME_HOST = (int)ESAPacket.DateTimeHost,
			ID_CARD_ENTRY_MODE = (int)ESAPacket.CardEntryMode,
			ID_PIN_CODING_MODE = (int)ESAPacket.PINCodingMode,
			ID_PAN = (int)ESAPacket.PAN,
			ID_EXPIRY_DATE = (int)ESAPacket.CardExpiryDate,
			ID_TRACK_2 = (int)ESAPacket.TRACK2,
			ID_AUTHORIZATION_CODE = (int)ESAPacket.AuthorizationCode,
			ID_REFERENCE_NUMBER = (int)ESAPacket.ReferenceNumber,
			ID_RESPONSE_CODE_HOST = (int)ESAPacket.ResponseCodeHost,
			ID_WORK_KEY = (int)ESAPacket.WorkKey,
			ID_TEXT_RESPONSE = (int)ESAPacket.TextResponse,
			ID_TERMINAL_DATE_TIME = (int)ESAPacket.TerminalDateTime,
			ID_TRX_ID = (int)ESAPacket.TrxID,
			ID_OPERATION = (int)ESAPacket.OperationCode,
			ID_TERMINAL_TRX_ID = (int)ESAPacket.TerminalTrxID,
			ID_TERMINAL_ID = (int)ESAPacket.TerminalID,
			ID_MERCHANT_ID = (int)ESAPacket.MerchantID,
			ID_DEBIT_AMOUNT = (int)ESAPacket.DebitAmount,
			ID_DEBIT_COUNT = (int)ESAPacket.DebitCount,
			ID_CREDIT_AMOUNT = (int)ESAPacket.CreditAmount,
			ID_CREDIT_COUNT = (int)ESAPacket.CreditCount,
			ID_ORIG_OPERATION = (int)ESAPacket.OrigOperation,
			ID_MAC = (int)ESAPacket.MAC,
			ID_STATUS = (int)ESAPacket.Status,
			ID_VOID_DEBIT_AMOUNT = (int)ESAPacket.VoidDebitAmount,
			ID_VOID_DEBIT_COUNT = (int)ESAPacket.VoidDebitCount,
			ID_VOID_CREDIT_AMOUNT = (int)ESAPacket.VoidCreditAmount,
			ID_VOID_CREDIT_COUNT = (int)ESAPacket.VoidCreditCount,
			ID_PROCESSING_FLAG = (int)ESAPacket.ProcessingFlag,
			ID_HOST_TRX_ID = (int)ESAPacket.HostTrxID,
			ID_RECIPIENT_ADDRESS = (int)ESAPacket.RecipientAddress,
			ID_CARD_WAIT_TIMEOUT = (int)ESAPacket.CardWaitTimeout,
			ID_COMMAND_MODE = (int)ESAPacket.CommandMode,
			ID_COMMAND_MODE2 = (int)ESAPacket.CommandMode2,
			ID_COMMAND_RESULT = (int)ESAPacket.CommandResult,
			ID_FILE_DATA = (int)ESAPacket.FileData,
			ID_CASHIER_REQUEST = (int)ESAPacket.CashierRequest,
			ID_CASHIER_RESPONSE = (int)ESAPacket.CashierResponse,
			ID_ACCOUNT_TYPE = (int)ESAPacket.AccountType,
			ID_COMMODITY_CODE = (int)ESAPacket.CommodityCode,
			ID_PAYMENT_DETAILS = (int)ESAPacket.PaymentDetails,
			ID_PROVIDER_CODE = (int)ESAPacket.ProviderCode,
			ID_ADDITIONAL_DATA = (int)ESAPacket.AdditionalData,
			ID_RECEIPT_DATA = (int)ESAPacket.ReceiptData,
			ID_MODEL_NO = (int)ESAPacket.ModelNo,
			ID_MESSAGE_ED = (int)ESAPacket.MessageED,
		}

		public long id { get; private set; }
		public string name { get; set; }
		public string info { get; set; }
		/// <summary>
		/// Maps request field numbers to their presence kind; Unpack fills it from FIELDS, and it
		/// is null until then.
		/// </summary>
		public Dictionary<int, fieldType> fields { get; private set; }
		public Dictionary<int, fieldType> fieldsResp { get; private set; }
		/// <summary>
		/// Maps field numbers to value text; it holds the request values and, in
		/// CreateFromXmlResponseString, the values read from a response.
		/// </summary>
		public Dictionary<int, string> fieldValues { get; private set; }

		private Dictionary<int, string> _fieldValuesResponse;
		/// <summary>
		/// Property. Value of the answer field.
		/// </summary>
		public Dictionary<int, string> fieldValuesResponse
		{
			get
			{
				// The dictionary is created on first read with room for 10 entries, so callers
				// never see null.
				if(_fieldValuesResponse == null)
				{
					_fieldValuesResponse = new Dictionary<int, string>(10);
				}
				return _fieldValuesResponse;
			}
		}

		/// <summary>
		/// Class constructor.
		/// </summary>
		public SAOperation()
		{
			id = 0;
			if(fieldValues == null)
			{
				fieldValues = new Dictionary<int, string>();
			}
		}

		/// <summary>
		/// Function for repacking data.
		/// </summary>
		/// <param name="nodeOper">XML node for repack.</param>
		/// <returns>True or false execution flag.</returns>
		public bool Unpack(XmlNode nodeOper)
		{
			// Only the root name is compared case-insensitively; the child elements below are
			// looked up by exact name.
			if(nodeOper.Name.ToUpper().Equals(NODE_ROOT))
			{
				XmlNode node = nodeOper.SelectSingleNode(NODE_ID);
				if(node != null)
				{
					long newid;
					// A missing ID element keeps the current id, but an unparsable one stops the
					// unpack with false before any other member is touched.
					if(long.TryParse(node.InnerText, out newid))
					{
						id = newid;
					}
					else
					{
						Trace.TraceError("Error operation id: {0}", node.InnerText);
						return false;
					}
				}

				node = nodeOper.SelectSingleNode(NODE_NAME);
				if(node != null)
				{
					name = node.InnerText;
				}

				node = nodeOper.SelectSingleNode(NODE_INFO);
				if(node != null)
				{
					info = node.InnerText;
				}
				
				// Without a FIELDS element, the field list from an earlier unpack, or null, stays
				// in place.
				node = nodeOper.SelectSingleNode(NODE_FIELDS);
				if(node != null)
				{
					fields = ParseFields(node.InnerText);
				}

				// Old values are cleared so nothing survives from a previous unpack; only numbers
				// listed in FIELDS are read, and empty value elements are skipped.
				if(fieldValues == null)
				{
					fieldValues = new Dictionary<int, string>();
				}
				else
				{
					fieldValues.Clear();
				}
				if(fields != null)
				{
					foreach(var fields_iter in fields)
					{
						node = nodeOper.SelectSingleNode(NODE_FIELDSVAL_BASE + fields_iter.Key.ToString());
						if(node != null && !string.IsNullOrEmpty(node.InnerText))
						{
							fieldValues[fields_iter.Key] = node.InnerText;
						}
					}
				}

				node = nodeOper.SelectSingleNode(NODE_FIELDSRESP);
				if(node != null)
				{
					fieldsResp = ParseFields(node.InnerText);
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Function for pack data to xml.
		/// </summary>
		/// <param name="doc">XmlDocumnet for add new data.</param>
		/// <returns>Modified xml node.</returns>
		public XmlNode Pack(XmlDocument doc)
		{
			// With no document there is nowhere to create elements, so null is returned.
			if(doc == null)
			{
				return null;
			}

			// The element is created by doc but not attached to it, so the caller decides where it
			// goes; Unpack finds children by name, so their order here does not matter.
			XmlNode retnode = doc.CreateElement(NODE_ROOT);
			XmlNode node = doc.CreateElement(NODE_ID);
			node.InnerText = id.ToString();
			retnode.AppendChild(node);

			node = doc.CreateElement(NODE_NAME);
			node.InnerText = name;
			retnode.AppendChild(node);

			node = doc.CreateElement(NODE_INFO);
			node.InnerText = info;
			retnode.AppendChild(node);

			node = doc.CreateElement(NODE_FIELDS);
			node.InnerText = PackFields(this.fields);
			retnode.AppendChild(node);

			node = doc.CreateElement(NODE_FIELDSRESP);
			node.InnerText = PackFields(this.fieldsResp);
			retnode.AppendChild(node);

			// Value elements are written for whatever is in fieldValues, not only for keys in
			// fields.
			foreach(var fld_value in fieldValues)
			{
				node = doc.CreateElement(NODE_FIELDSVAL_BASE + fld_value.Key.ToString());
				node.InnerText = fld_value.Value;
				retnode.AppendChild(node);
			}
			return retnode;
		}

		/// <summary>
		/// Function for create XML string for service.
		/// </summary>
		/// <param name="charset">Data encoding.</param>
		/// <param name="timeoutSec">The service execution limit.</param>
		/// <param name="sessionId">Identifier sessions of transactions.</param>
		/// <returns>XML request string.</returns>
		public String CreateXmlStringForService(string charset, int timeoutSec, int sessionId)
		{
			XmlDocument doc = new XmlDocument();
			// The charset only becomes the encoding text of the declaration; the returned string
			// itself is not encoded here.
			XmlNode xmldecl = doc.CreateXmlDeclaration("1.0", charset, null);
			doc.AppendChild(xmldecl);

			XmlNode rootnode = doc.CreateElement("request");
			foreach(var fld_value in fieldValues)
			{
				XmlNode node = doc.CreateElement("field");
				node.InnerText = fld_value.Value;
				XmlAttribute attr = doc.CreateAttribute("id");
				attr.Value = fld_value.Key.ToString();
				node.Attributes.Append(attr);
				rootnode.AppendChild(node);
			}

			// Timeout and session elements are added only for positive values. For example, values
			// {4:"100"}, timeoutSec 30 and sessionId 0 give a request with one field element with
			// id 4 and text 100, a timeout element with text 30, and no sessionID element.
			if(timeoutSec > 0)
			{
				XmlNode timeout = doc.CreateElement("timeout");
				timeout.InnerText = timeoutSec.ToString();
				rootnode.AppendChild(timeout);
			}
			if(sessionId > 0)
			{
				XmlNode session = doc.CreateElement("sessionID");
				session.InnerText = sessionId.ToString();
				rootnode.AppendChild(session);
			}
			doc.AppendChild(rootnode);
			return doc.OuterXml;
		}

		/// <summary>
		/// Function to create an instance of class from the response message.
		/// </summary>
		/// <param name="xmlRresponseString">The response message to the request.</param>
		/// <returns>Class instance SAOperation.</returns>
		public static SAOperation CreateFromXmlResponseString(String xmlRresponseString)
		{
			SAOperation op = new SAOperation();
			XmlDocument doc = new XmlDocument();
			// No external resources such as DTDs are resolved while loading; malformed XML makes
			// LoadXml throw, and that exception is not caught here.
			doc.XmlResolver = null;
			doc.LoadXml(xmlRresponseString);
			// Field elements are found at any depth. Values go into fieldValues, not
			// fieldValuesResponse; a repeated id keeps the last value, and elements with a missing
			// or non-integer id are only traced.
			XmlNodeList fields = doc.GetElementsByTagName("field");
			foreach(XmlNode xmlnode in fields)
			{
				XmlAttribute attr = xmlnode.Attributes["id"];
				if(attr != null)
				{
					int id = 0;
					if(int.TryParse(attr.Value, out id))
					{
						op.fieldValues[id] = xmlnode.InnerText;
					}
					else
					{
						Trace.TraceError("Can't convert id attribute's name to integer! " + attr.Name);
					}
				}
				else
				{
					Trace.TraceError("No id attribute of field tag! " + xmlnode.Name);
				}
			}
			return op;
		}

		/// <summary>
		/// Function for pack cache table of fields.
		/// </summary>
		/// <param name="flds">Cache table of fields.</param>
		/// <returns>Data of cache table in line format.</returns>
		static private string PackFields(Dictionary<int, fieldType> flds)
		{
			// A null table packs to an empty string, which ParseFields reads back as an empty
			// table.
			if(flds == null)
			{
				return string.Empty;
			}
			StringBuilder sbuf = new StringBuilder(500);
			bool first = true;
			foreach(KeyValuePair<int, fieldType> fields_iter in flds)
			{
				if(!first)
				{
					sbuf.Append(",");
				}
				first = false;
				sbuf.Append(fields_iter.Key);
				// Absent adds no letter, so {4: Mandatory, 7: Optional, 9: Absent} gives
				// "4M,7O,9".
				switch(fields_iter.Value)
				{
					case fieldType.Optional:
						sbuf.Append("O");
						break;
					case fieldType.Mandatory:
						sbuf.Append("M");
						break;
				}

			}
			return sbuf.ToString();
		}

		/// <summary>
		/// Function for parse format fields in to cache table.
		/// </summary>
		/// <param name="strfields">String of fields.</param>
		/// <returns>Cache table on fields.</returns>
		private static Dictionary<int, fieldType> ParseFields(string strfields)
		{
			Dictionary<int, fieldType> dict = new Dictionary<int, fieldType>();
			if(!string.IsNullOrEmpty(strfields))
			{
				string[] fields = strfields.Split(',');
				char[] lastChars = new char[] { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
				foreach(string fld in fields)
				{
					// Empty tokens, such as the middle one in "4M,,7O", are skipped.
					if(!string.IsNullOrEmpty(fld))
					{
						// The flag is the last character, upper-cased, so "7o" is Optional; any
						// other last character, such as a digit, gives Absent.
						string flag = fld.Substring(fld.Length - 1).ToUpper();
						int fldnumber = 0;
						fieldType fldType = fieldType.Absent;
						if(flag.Equals("M"))
						{
							fldType = fieldType.Mandatory;
						}
						else if(flag.Equals("O"))
						{
							fldType = fieldType.Optional;
						}
						try
						{
							string s = fld;
							// Finds the first position that is not a digit and cuts the token
							// there. For "12M", positions 0 and 1 are digits and position 2 is
							// not, so s becomes "12"; a token of only digits is left whole.
							for(int iter = 0; iter < fld.Length; iter++)
							{
								if(fld.IndexOfAny(lastChars, iter) != iter)
								{
									s = fld.Substring(0, iter);
									break;
								}
							}
							int number;
							// If the digit run is empty because the token starts with a non-digit,
							// or if it overflows int, TryParse fails and the field is stored under
							// key 0.
							if(int.TryParse(s, out number))
							{
								fldnumber = number;
							}
						}
						catch(Exception ex)
						{
							Trace.TraceError("Parse field {0} error:{1}", fld, ex.Message);
							continue;
						}
						// A repeated field number keeps the type of its last occurrence.
						dict[fldnumber] = fldType;
					}
				}
			}
			return dict;
		}

		/// <summary>
		/// Function for copy fields data from one class instance to another 
		/// </summary>
		/// <param name="operation">The class SAOperation</param>
		public void Copy(SAOperation operation)
		{
			// Copies only non-empty values and overwrites matching keys; keys absent from
			// operation keep their current values here.
			foreach(var fld_value in operation.fieldValues)
			{
				if(!string.IsNullOrEmpty(fld_value.Value))
				{
					this.fieldValues[fld_value.Key] = fld_value.Value;
				}
			}
		}
	}
}
