/*
 * Holds one transaction as a COM-visible object: fixed fields are public properties, and extra
 * fields live in a list of id/value records. Integer properties start at INT_DUMMY to mark them
 * unset, and string properties start null. SetField and SetFieldInt put ids found in
 * additionalFields into the record list, replacing an earlier record with the same id. SetFieldInt
 * also routes known integer ids to their properties. GetField and GetFieldInt read only the record
 * list, and CloneTo copies properties and records onto another packet.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DC.Shared.Enums;
using DC.Shared.Helpers;
using DC.Shared.Infrastructure;
using DC.Shared.Models;

namespace DualConnector
{
    /// <summary>
    /// ClassInterfaceType.None gives COM clients no class interface, so they reach the packet only
    /// through the interfaces it implements, such as ISAPacket; the fixed Guid and ProgId pin its
    /// COM identity.
    /// </summary>
    [Guid("F1E92F81-2791-397E-89D4-BB29C88F7FE2"), ProgId("DualConnector.SAPacket"), ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class SAPacket : ISAPacket
    {
        /// <summary>
        /// The constructor sets every integer property to this value, so code reading a packet must
        /// treat -1 as unset rather than as a real number.
        /// </summary>
        public const int INT_DUMMY = -1; // "Default" value

        /// <summary>
        /// Extra fields as records; readonly, so the same list object lives as long as the packet
        /// and is the one GetFields hands out.
        /// </summary>
        private readonly List<SARecord> fields;

        #region ISAPacket Members

        /// <summary>
        /// Ids in additionalFields are stored as records. A null or empty value returns false and
        /// leaves any earlier record in place; otherwise the old record is removed and the new one
        /// appended. additionalFields is checked first, so such an id becomes a record whatever
        /// ESAPacket case it would match.
        /// </summary>
        public bool SetField(int fldId, string value)
        {
            if (additionalFields.Contains(fldId))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    SARecord lField = new SARecord();
                    // The id is narrowed to a byte; every id in additionalFields fits.
                    lField.id = (byte)fldId;
                    lField.value = value;

                    DeleteField(fldId);
                    fields.Add(lField);
                    return true;
                }
                return false;
            }
            else
                switch ((ESAPacket)fldId)
                {
                    // For the ids listed here the method only returns true and does not store
                    // value, so these fields are set through their properties; any id not listed
                    // returns false.
                    case ESAPacket.Amount:
                    case ESAPacket.AdditionalAmount:
                    case ESAPacket.CurrencyCode:
                    case ESAPacket.DateTimeHost:
                    case ESAPacket.PAN:
                    case ESAPacket.CardExpiryDate:
                    case ESAPacket.TRACK2:
                    case ESAPacket.AuthorizationCode:
                    case ESAPacket.ReferenceNumber:
                    case ESAPacket.ResponseCodeHost:
                    case ESAPacket.PinBlock:
                    case ESAPacket.PinKey:
                    case ESAPacket.WorkKey:
                    case ESAPacket.TextResponse:
                    case ESAPacket.TerminalDateTime:
                    case ESAPacket.TerminalID:
                    case ESAPacket.MerchantID:
                    case ESAPacket.MAC:
                    case ESAPacket.CashierRequest:
                    case ESAPacket.CashierResponse:
                    case ESAPacket.CommodityCode:
                    case ESAPacket.PaymentDetails:
                    case ESAPacket.ProviderCode:
                    case ESAPacket.Acquirer:
                    case ESAPacket.DebitAmount:
                    case ESAPacket.DebitCount:
                    case ESAPacket.CreditAmount:
                    case ESAPacket.CreditCount:
                    case ESAPacket.VoidDebitAmount:
                    case ESAPacket.VoidDebitCount:
                    case ESAPacket.VoidCreditAmount:
                    case ESAPacket.VoidCreditCount:
                    case ESAPacket.AdminTrack2:
                    case ESAPacket.AdminPinBlock:
                    case ESAPacket.AdminPAN:
                    case ESAPacket.AdminCardExpiryDate:
                    case ESAPacket.FileData:
                    case ESAPacket.AccountType:
                    case ESAPacket.AdditionalData:
                    case ESAPacket.ReceiptData:
                    case ESAPacket.DeviceSerNumber:
                    case ESAPacket.AmountFee:
                    case ESAPacket.TerminalOutID:
                    case ESAPacket.ResultFile:
                    case ESAPacket.ReportFile:
                    case ESAPacket.CVV2:
                    case ESAPacket.ModelNo:
                        {
                            return true;
                        }
                    // These two ids behave the same as the cases above.
                    case ESAPacket.MessageED:
                    case ESAPacket.FileName:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
        }

        public int CardEntryMode { get; set; }

        public int TrxID { get; set; }

        public int TerminalTrxID { get; set; }

        public int OperationCode { get; set; }

        public int Status { get; set; }

        public int HostTrxID { get; set; }

        public int CommandMode { get; set; }

        public int CommandMode2 { get; set; }

        public int CommandResult { get; set; }

        public int OrigOperation { get; set; }

        public int ProcessingFlag { get; set; }

        public int AdminCardEntryMode { get; set; }

        public int PINCodingMode { get; set; }

        public int CardWaitTimeout { get; set; }

        public int RecipientAddress { get; set; }

        /// <summary>
        /// String fields are never written by SetField; they are read and written only through
        /// these properties and copied by CloneTo.
        /// </summary>
        public string Amount { get; set; }

        public string AdditionalAmount { get; set; }

        public string CurrencyCode { get; set; }

        public string DateTimeHost { get; set; }

        public string PAN { get; set; }

        public string CardExpiryDate { get; set; }

        public string TRACK2 { get; set; }

        public string AuthorizationCode { get; set; }

        public string ReferenceNumber { get; set; }

        public string ResponseCodeHost { get; set; }

        public string PinBlock { get; set; }

        public string PinKey { get; set; }

        public string WorkKey { get; set; }

        public string TextResponse { get; set; }

        public string TerminalDateTime { get; set; }

        public string TerminalID { get; set; }

        public string MerchantID { get; set; }

        public string MAC { get; set; }

        public string CashierRequest { get; set; }

        public string CashierResponse { get; set; }

        public string CommodityCode { get; set; }

        public string PaymentDetails { get; set; }

        public string ProviderCode { get; set; }

        public string Acquirer { get; set; }

        public string DebitAmount { get; set; }

        public string DebitCount { get; set; }

        public string CreditAmount { get; set; }

        public string CreditCount { get; set; }

        public string VoidDebitAmount { get; set; }

        public string VoidDebitCount { get; set; }

        public string VoidCreditAmount { get; set; }

        public string VoidCreditCount { get; set; }

        public string AdminTrack2 { get; set; }

        public string AdminPinBlock { get; set; }

        public string AdminPAN { get; set; }

        public string AdminCardExpiryDate { get; set; }

        public string FileData { get; set; }

        public string AccountType { get; set; }

        public string AdditionalData { get; set; }

        public string ReceiptData { get; set; }

        public string DeviceSerNumber { get; set; }

        public string AmountFee { get; set; }

        public string TerminalOutID { get; set; }

        public string ResultFile { get; set; }

        public string ReportFile { get; set; }

        public string FileName { get; set; }
        public string MessageED { get; set; }

        public string CVV2 { get; set; }

        public string ModelNo { get; set; }

        #endregion

        // Additional fields
        public int TermResponseStatus { get; set; }
        /// <summary>
        /// These three sit outside the ISAPacket region; SetFieldInt and CloneTo handle them like
        /// the other integer properties.
        /// </summary>
        public int TransactionStatus { get; set; }
        public int SlipNumber { get; set; }

        /// <summary>
        /// Ids kept in the record list rather than in properties; SetField and SetFieldInt consult
        /// it before their switches.
        /// </summary>
        private List<int> additionalFields = new List<int>
                {
                    2, 3, 5, 7, 20, 22, 24, 33, 35, 37, 38, 44, 45, 48, 55, 58, 59, 61, 62, 66, 68, 69,
                    72, 73, 74, 75, 78, 84, 85, 91, 94, 95, 96, 97, 98, 99, 100, 101, 102, 103, 104, 105
                };

        /// <summary>
        /// Field initializers, including additionalFields, run before this body; the record list
        /// starts empty with room for 10.
        /// </summary>
        public SAPacket()
        {
            fields = new List<SARecord>(10);

            this.CardEntryMode = INT_DUMMY;
            this.TrxID = INT_DUMMY;
            this.TerminalTrxID = INT_DUMMY;
            this.OperationCode = INT_DUMMY;
            this.Status = INT_DUMMY;
            this.HostTrxID = INT_DUMMY;
            this.CommandMode = INT_DUMMY;
            this.CommandMode2 = INT_DUMMY;
            this.CommandResult = INT_DUMMY;
            this.OrigOperation = INT_DUMMY;
            this.ProcessingFlag = INT_DUMMY;
            this.AdminCardEntryMode = INT_DUMMY;
            this.PINCodingMode = INT_DUMMY;
            this.CardWaitTimeout = INT_DUMMY;
            this.RecipientAddress = INT_DUMMY;
            this.TermResponseStatus = INT_DUMMY;
            this.TransactionStatus = INT_DUMMY;
            this.SlipNumber = INT_DUMMY;
        }

        /// <summary>
        /// Overwrites every property of packet with this packet's values and replaces its records
        /// with the same SARecord objects. Records are therefore shared, not copied: changing a
        /// record's value through one packet shows in the other. A null packet is ignored.
        /// </summary>
        public void CloneTo(SAPacket packet)
        {
            if (packet != null)
            {
                packet.CardEntryMode = this.CardEntryMode;
                packet.TrxID = this.TrxID;
                packet.TerminalTrxID = this.TerminalTrxID;
                packet.OperationCode = this.OperationCode;
                packet.Status = this.Status;
                packet.HostTrxID = this.HostTrxID;
                packet.CommandMode = this.CommandMode;
                packet.CommandMode2 = this.CommandMode2;
                packet.CommandResult = this.CommandResult;
                packet.OrigOperation = this.OrigOperation;
                packet.ProcessingFlag = this.ProcessingFlag;
                packet.AdminCardEntryMode = this.AdminCardEntryMode;
                packet.PINCodingMode = this.PINCodingMode;
                packet.CardWaitTimeout = this.CardWaitTimeout;
                packet.RecipientAddress = this.RecipientAddress;
                packet.Amount = this.Amount;
                packet.AdditionalAmount = this.AdditionalAmount;
                packet.CurrencyCode = this.CurrencyCode;
                packet.DateTimeHost = this.DateTimeHost;
                packet.PAN = this.PAN;
                packet.CardExpiryDate = this.CardExpiryDate;
                packet.TRACK2 = this.TRACK2;
                packet.AuthorizationCode = this.AuthorizationCode;
                packet.ReferenceNumber = this.ReferenceNumber;
                packet.ResponseCodeHost = this.ResponseCodeHost;
                packet.PinBlock = this.PinBlock;
                packet.TextResponse = this.TextResponse;
                packet.TerminalDateTime = this.TerminalDateTime;
                packet.TerminalID = this.TerminalID;
                packet.MerchantID = this.MerchantID;
                packet.MAC = this.MAC;
                packet.CashierRequest = this.CashierRequest;
                packet.CashierResponse = this.CashierResponse;
                packet.CommodityCode = this.CommodityCode;
                packet.PaymentDetails = this.PaymentDetails;
                packet.ProviderCode = this.ProviderCode;
                packet.Acquirer = this.Acquirer;
                packet.WorkKey = this.WorkKey;
                packet.DebitAmount = this.DebitAmount;
                packet.DebitCount = this.DebitCount;
                packet.CreditAmount = this.CreditAmount;
                packet.CreditCount = this.CreditCount;
                packet.VoidDebitAmount = this.VoidDebitAmount;
                packet.VoidDebitCount = this.VoidDebitCount;
                packet.VoidCreditAmount = this.VoidCreditAmount;
                packet.VoidCreditCount = this.VoidCreditCount;
                packet.PinKey = this.PinKey;
                packet.AdminTrack2 = this.AdminTrack2;
                packet.AdminPinBlock = this.AdminPinBlock;
                packet.AdminPAN = this.AdminPAN;
                packet.AdminCardExpiryDate = this.AdminCardExpiryDate;
                packet.FileData = this.FileData;
                packet.AccountType = this.AccountType;
                packet.AdditionalData = this.AdditionalData;
                packet.ReceiptData = this.ReceiptData;
                packet.DeviceSerNumber = this.DeviceSerNumber;
                packet.AmountFee = this.AmountFee;
                packet.TerminalOutID = this.TerminalOutID;
                packet.ResultFile = this.ResultFile;
                packet.ReportFile = this.ReportFile;
                packet.FileName = this.FileName;
                packet.CVV2 = this.CVV2;
                packet.TermResponseStatus = this.TermResponseStatus;
                packet.TransactionStatus = this.TransactionStatus;
                packet.SlipNumber = this.SlipNumber;
                packet.MessageED = this.MessageED;
                packet.ModelNo = this.ModelNo;

                // Clearing first drops the target's own records, so it ends with exactly this
                // packet's records in the same order.
                packet.fields.Clear();
                foreach (SARecord item in fields)
                {
                    packet.fields.Add(item);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. Callers that add or remove records change this packet
        /// directly and can add a second record with an id already present, which GetField would
        /// not reach.
        /// </summary>
        public List<SARecord> GetFields()
        {
            return fields;
        }


        #region new api

        /// <summary>
        /// Ids in additionalFields are stored as decimal text, e.g. 42 becomes "42", replacing any
        /// earlier record. There is no empty check here, so this always succeeds for them. Known
        /// integer ids go to their property, and any other id returns false.
        /// </summary>
        public bool SetFieldInt(int fldId, int intvalue)
        {
            if (additionalFields.Contains(fldId))
            {
                string value = intvalue.ToString();
                SARecord lField = new SARecord();
                lField.id = (byte)fldId;
                lField.value = value;

                DeleteField(fldId);
                fields.Add(lField);
                return true;
            }


            // Reached only for ids not in additionalFields.
            switch ((ESAPacket)fldId)
            {
                case ESAPacket.CardEntryMode:
                    {
                        CardEntryMode = intvalue;
                        break;
                    }
                case ESAPacket.TrxID:
                    {
                        TrxID = intvalue;
                        break;
                    }
                case ESAPacket.TerminalTrxID:
                    {
                        TerminalTrxID = intvalue;
                        break;
                    }
                case ESAPacket.OperationCode:
                    {
                        OperationCode = intvalue;
                        break;
                    }
                case ESAPacket.Status:
                    {
                        Status = intvalue;
                        break;
                    }
                case ESAPacket.HostTrxID:
                    {
                        HostTrxID = intvalue;
                        break;
                    }
                case ESAPacket.CommandMode:
                    {
                        CommandMode = intvalue;
                        break;
                    }
                case ESAPacket.CommandMode2:
                    {
                        CommandMode2 = intvalue;
                        break;
                    }
                case ESAPacket.CommandResult:
                    {
                        CommandResult = intvalue;
                        break;
                    }
                case ESAPacket.OrigOperation:
                    {
                        OrigOperation = intvalue;
                        break;
                    }
                case ESAPacket.ProcessingFlag:
                    {
                        ProcessingFlag = intvalue;
                        break;
                    }
                case ESAPacket.AdminCardEntryMode:
                    {
                        AdminCardEntryMode = intvalue;
                        break;
                    }
                case ESAPacket.PINCodingMode:
                    {
                        PINCodingMode = intvalue;
                        break;
                    }
                case ESAPacket.CardWaitTimeout:
                    {
                        CardWaitTimeout = intvalue;
                        break;
                    }
                case ESAPacket.RecipientAddress:
                    {
                        RecipientAddress = intvalue;
                        break;
                    }

                case ESAPacket.TermResponseStatus:
                    {
                        TermResponseStatus = intvalue;
                        break;
                    }
                case ESAPacket.TransactionStatus:
                    {
                        TransactionStatus = intvalue;
                        break;
                    }
                case ESAPacket.SlipNumber:
                    {
                        SlipNumber = intvalue;
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }
            // Every case that breaks out of the switch has set a property, so true here means the
            // value was stored.
            return true;
        }
        /// <summary>
        /// Removes only the first record with this id; SetField and SetFieldInt always call it
        /// before adding, so records added through them leave at most one per id.
        /// </summary>
        private void DeleteField(int fldId)
        {
            SARecord fld = null;

            foreach (SARecord item in fields)
            {
                // Ids are compared as bytes, so in the default unchecked context an int id above
                // 255 wraps, e.g. 258 matches record id 2.
                if (item.id == (byte)fldId)
                {
                    fld = item;
                    break;
                }
            }
            if (fld != null) fields.Remove(fld);
        }

        /// <summary>
        /// Returns the value of the first record with this id, or null when none exists. Properties
        /// are not consulted, so a field held only in a property, such as Amount, reads as null
        /// here.
        /// </summary>
        public string GetField(int fldId)
        {
            if (fields != null)
            {
                foreach (SARecord item in fields)
                {
                    if (item.id == (byte)fldId)
                    {
                        return item.value;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 0 for a missing, empty or non-numeric record, e.g. "12a" gives 0 while "-5"
        /// gives -5. So 0 cannot tell a stored zero from no value, and INT_DUMMY is not used here.
        /// </summary>
        public int GetFieldInt(int fldId)
        {
            string value = GetField(fldId);
            int res;

            if ((!string.IsNullOrEmpty(value)) && (int.TryParse(value, out res)))
            {
                return res;
            }

            return 0;
        }

        #endregion new api
    }
}
