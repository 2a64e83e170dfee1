/*
 * Holds the plain data objects that describe what gets printed: sales invoices and their
 * subclasses, returns, cash register bills, month tax totals and the pieces of an end-of-day
 * report. No member computes anything, so every total, tax amount and credit balance is filled in
 * by the caller. The tests pass each invoice subclass through the same PrintInvoice parameter, and
 * its extra fields then show up as extra blocks on the receipt. Item lists start empty rather than
 * null. BillTypeID and BillsSummary.BillType carry enum values as plain ints.
 */
using System;
using System.Collections.Generic;

namespace PrinterDTO2
{
    /// <summary>
    /// A sales invoice as handed to FentetorPrinter. On taxed invoices PriceSum of each item is
    /// net and Ddv is its VAT percentage.
    /// </summary>
    public class PrintInvoice
    {
        public string Number { get; set; }
        public DateTime InvDate { get; set; }
        /// <summary>
        /// The list uses the base item type so it can hold Pos2InvoiceItem or QuabenixInvoiceItem
        /// objects, as the test fixtures do. The initializer gives every new invoice an empty list.
        /// </summary>
        public List<PrintInvoiceItem> Items { get; set; } = new List<PrintInvoiceItem>();
        public Client Client { get; set; }
        public bool Taxed { get; set; }
        public Taxes Taxes { get; set; }
        public decimal Total { get; set; }
        public decimal PopByProduct { get; set; }
        /// <summary>
        /// The test invoices leave this at zero, and the sales invoice test then expects no text
        /// beginning 'Popust na ra'.
        /// </summary>
        public decimal TotalPopOnInvoice { get; set; }
        public string PaymentTypeName { get; set; }
        public string StaffName { get; set; }
        public string Comment { get; set; }
    }

    /// <summary>
    /// In the B2B test, the three Firm fields are printed ahead of the inherited Client block,
    /// which holds the other party.
    /// </summary>
    public class PrintB2BInvoice : PrintInvoice
    {
        public string FirmName { get; set; }
        public string FirmAddress { get; set; }
        public string FirmVatNumber { get; set; }
    }

    /// <summary>
    /// Invoice of a loyalty club member; the points block prints for ClientID above 1.
    /// </summary>
    public class DaltatiaInvoice : PrintInvoice
    {
        public DaltatiaBonuses Bonuses { get; set; }
    }

    public class DaltatiaBonuses
    {
        public int ClientID { get; set; }
        public string Heading { get; set; }
        public string ClientName { get; set; }
        public decimal PointsBefore { get; set; }
        public decimal PointsAfter { get; set; }
        public List<string> BonusLines { get; set; } = new List<string>();
    }

    /// <summary>
    /// Canteen delivery note paid from a worker's card; the card block prints for ClientID above 1.
    /// </summary>
    public class QuabenixInvoice : PrintInvoice
    {
        /// <summary>
        /// This is separate from the inherited Client.ClientID; the canteen fixture sets only this
        /// one.
        /// </summary>
        public int ClientID { get; set; }
        public string Heading { get; set; }
        public string ClientName { get; set; }
        public string CardNumber { get; set; }
        /// <summary>
        /// Both balances are supplied, not derived. The canteen fixture gives 20.00 before and
        /// 14.50 after for a 5.50 total.
        /// </summary>
        public decimal CreditBefor { get; set; }
        public decimal CreditAfter { get; set; }
        /// <summary>
        /// In the canteen test, each reservation prints its own lines, with Id shown as the
        /// reservation number and ForDay as a date.
        /// </summary>
        public QuabenixReservation CompletedReservation { get; set; }
        public QuabenixReservation AddedReservation { get; set; }
    }

    public class QuabenixReservation
    {
        public int Id { get; set; }
        public DateTime ForDay { get; set; }
        /// <summary>
        /// This is kept as text, for example "11:00", and the test expects it back unchanged.
        /// </summary>
        public string SelectedTime { get; set; }
        /// <summary>
        /// A meal number. The canteen test expects 5 as the text 'hladni obrok' and 2 as 'obrok 2'.
        /// </summary>
        public int SelectedMeal { get; set; }
    }

    /// <summary>
    /// Fiscally confirmed invoice: EOR and ZOI codes and the text of its QR code.
    /// </summary>
    public class ETaxInvoice : PrintInvoice
    {
        public string EOR { get; set; }
        public string ZOI { get; set; }
        /// <summary>
        /// The fiscal test decodes the printed QR image and requires exactly this string back.
        /// </summary>
        public string QR { get; set; }
    }

    public class PrintInvoiceItem
    {
        public string ProductNumber { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Quantity is a decimal, so it can be fractional (1.5 kg in the fixtures) or negative on
        /// returns.
        /// </summary>
        public decimal Quantity { get; set; }
        /// <summary>
        /// This is the line amount, not a unit price; QuabenixInvoiceItem adds Price for that. The
        /// canteen fixture sets PriceSum = Price × Quantity = 5.50 × 1.
        /// </summary>
        public decimal PriceSum { get; set; }
        public decimal Ddv { get; set; }
    }

    public class Pos2InvoiceItem : PrintInvoiceItem
    {
        public string Unit { get; set; }
    }

    public class QuabenixInvoiceItem : PrintInvoiceItem
    {
        public string Unit { get; set; }
        /// <summary>
        /// Unit price, beside the inherited PriceSum line amount.
        /// </summary>
        public decimal Price { get; set; }
    }

    public class Client
    {
        public int ClientID { get; set; }
        /// <summary>
        /// In the tests, a firm client fills Name, Address, PostNum, PostName and TaxNumber with
        /// this true. A person fills FirstName and LastName and leaves it false.
        /// </summary>
        public bool IsFirm { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string PostNum { get; set; }
        public string PostName { get; set; }
        public string TaxNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// Two VAT rates (percent), their bases and their VAT amounts.
    /// </summary>
    public class Taxes
    {
        /// <summary>
        /// Each rate pairs with the same-numbered Base and Sum, and the sums are stored, not
        /// computed: Base1 10.00 at DDV1 22 carries Ddv1Sum 2.20. The tests expect base plus sum,
        /// here 12.20, as a third figure in the tax table.
        /// </summary>
        public decimal DDV1 { get; set; }
        public decimal DDV2 { get; set; }
        public decimal Base1 { get; set; }
        public decimal Base2 { get; set; }
        public decimal Ddv1Sum { get; set; }
        public decimal Ddv2Sum { get; set; }
    }

    /// <summary>
    /// This class adds no members; it is used as its own type for the tax block of the end-of-day
    /// report.
    /// </summary>
    public class TaxSummary : Taxes
    {
    }

    public class TaxesMonthSummray : Taxes
    {
        /// <summary>
        /// Month runs 1 to 12 in the tests, and 3 is expected to print as 'March'.
        /// </summary>
        public int Month { get; set; }
        public int Year { get; set; }
    }

    /// <summary>
    /// Return of goods from the invoice numbered SourceNumber.
    /// </summary>
    public class PrintInvoiceReturn
    {
        public string Number { get; set; }
        /// <summary>
        /// Number identifies the return itself and SourceNumber the invoice being returned; the
        /// return test expects both printed.
        /// </summary>
        public string SourceNumber { get; set; }
        public DateTime InvReturnDate { get; set; }
        public List<PrintInvoiceReturnItem> Items { get; set; } = new List<PrintInvoiceReturnItem>();
        public bool Taxed { get; set; }
        public Taxes Taxes { get; set; }
        /// <summary>
        /// On a return, the tests give quantities, sums, tax amounts and Total as negatives.
        /// </summary>
        public decimal Total { get; set; }
        public string PaymentTypeName { get; set; }
        public string StaffName { get; set; }
        public string Comment { get; set; }
    }

    public class PrintInvoiceReturnItem
    {
        public string ProductNumber { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        public decimal PriceSum { get; set; }
        public decimal Ddv { get; set; }
    }

    public class Pos2InvoiceReturnItem : PrintInvoiceReturnItem
    {
        public string Unit { get; set; }
    }

    /// <summary>
    /// A cash register bill; BillTypeID is one of the BillType values.
    /// </summary>
    public class PrintBill
    {
        public string Number { get; set; }
        public DateTime DateBill { get; set; }
        /// <summary>
        /// This is an int rather than the enum, so callers cast, as in (int)BillType.CashDeposit.
        /// Nothing keeps it inside the defined values.
        /// </summary>
        public int BillTypeID { get; set; }
        public decimal Cash { get; set; }
        public string StaffName { get; set; }
    }

    /// <summary>
    /// Values begin at 1, so the default 0 of an unset BillTypeID matches no member.
    /// </summary>
    public enum BillType
    {
        CashFromInvoices = 1,
        CashDeposit = 2,
        CashWithdrawal = 3,
        CashReturn = 4,
        PresonalWithdrawal = 5,
        InvoiceReversal = 6
    }

    public static class PosBills
    {
        /// <summary>
        /// The bill kinds as the end-of-day report keys them; the same values as BillType.
        /// </summary>
        public enum EnumOut
        {
            /// <summary>
            /// Each member is initialised from BillType, so casting an int between the two enums
            /// keeps the same kind.
            /// </summary>
            CashFromInvoices = BillType.CashFromInvoices,
            CashDeposit = BillType.CashDeposit,
            CashWithdrawal = BillType.CashWithdrawal,
            CashReturn = BillType.CashReturn,
            PresonalWithdrawal = BillType.PresonalWithdrawal,
            InvoiceReversal = BillType.InvoiceReversal
        }
    }

    /// <summary>
    /// Cash movements of one day; BillsSummary.BillType holds a BillType value.
    /// </summary>
    public class BillDiary
    {
        /// <summary>
        /// Both figures are supplied. In the day fixture, 100.00 at start plus 160.50 from invoices
        /// less a 10.00 withdrawal equals its 250.50 at end.
        /// </summary>
        public decimal RegisterAtStart { get; set; }
        public decimal RegisterAtEnd { get; set; }
        public List<BillsSummary> Bills { get; set; } = new List<BillsSummary>();
    }

    public class BillsSummary
    {
        /// <summary>
        /// The same class serves two lists. The cash-movement list sets this to a BillType value,
        /// while the payment-type list leaves it 0 and sets Name instead.
        /// </summary>
        public int BillType { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public decimal Total { get; set; }
    }

    public class TurnOverForDay
    {
        public DateTime Date { get; set; }
        public List<InvoicedSummary> Turnover { get; set; } = new List<InvoicedSummary>();
    }

    public class InvoicedSummary
    {
        /// <summary>
        /// This flag splits turnover into two rows. The day test expects the false row labelled
        /// 'Izdelki' and the true row 'Storitve'.
        /// </summary>
        public bool IsService { get; set; }
        public decimal Quantity { get; set; }
        public decimal Sum { get; set; }
    }

    public class PosInvSummary
    {
        /// <summary>
        /// The day test expects the rows in the order given, with the ID zero-padded to four
        /// digits, so 17 prints as 0017.
        /// </summary>
        public int ClientInvoiceID { get; set; }
        public decimal Discount { get; set; }
        public decimal Total { get; set; }
    }

    public enum StaffPrintLocEnum
    {
        /// <summary>
        /// These values match the int StaffPrintLoc in the printer settings; 0 has no member.
        /// </summary>
        Begining = 1,
        End = -1
    }
}
