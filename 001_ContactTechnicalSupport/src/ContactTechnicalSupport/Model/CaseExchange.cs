/*
 * Plain data classes for a support case sent to or received from the service: CaseExchange holds
 * transaction status and messages, case identifiers and text, and nested account, asset and
 * contact objects. All members are auto-properties with no checks, so any of them may be null.
 */
using System.Collections.Generic;


namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Shared by AccountInCaseExchange and Contact; only the country is carried.
    /// </summary>
    public class Address
    {
        public string Country { get; set; }
    }

    /// <summary>
    /// A separate shape from AccountInCaseExchange, which is the account type nested inside a case.
    /// </summary>
    public class Account
    {
        public string CustomerId { get; set; }
        public string AccountID { get; set; }
    }



    public class Asset
    {
        public string SerialNumber { get; set; }
        public string ProductNumber { get; set; }
        public string ID { get; set; }
    }
    public class AccountInCaseExchange
    {
        public string AccountName { get; set; }
        public Address Address { get; set; }
    }

    public class Contact
    {
        public string ContactID { get; set; }
        public string ContactType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PrimaryEmailAddress { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string Extension { get; set; }
        public string Work { get; set; }
        public string OtherPhone { get; set; }
        public Address Address { get; set; }
    }
    public class CaseExchange
    {
        public string TransactionID { get; set; }
        public string TransactionStatus { get; set; }
        public string MessageCode { get; set; }
        public string MessageDescription { get; set; }
        public string StatusLine { get; set; }
        public string CaseID { get; set; }
        public string ID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string CustomerB2BName { get; set; }
        public string IncomingChannel { get; set; }
        public AccountInCaseExchange Account { get; set; }
        public Asset Asset { get; set; }
        /// <summary>
        /// A list, so one case can carry any number of contacts, including none.
        /// </summary>
        public IList<Contact> Contact { get; set; }

    }
}
