using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.SupportAssistant.Engine.Contact;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// Creates the support case for a contact: the customer (RegistrationInfo), the product
    /// (Product) and the problem go to the case service as a RESTAPICRMCreateCaseExtRequest, posted
    /// through AWSUtil to the API the contact option names (its optionUrl).
    /// </summary>
    public class SFDCClient
    {
        /// <summary>
        /// SUCCEED with the case's Id and CaseNumber; TIMEOUT_SFDC when no answer came (AWSUtil
        /// gives "" for every failure), INVALID_SFCASE when the answer holds faults or no case.
        /// </summary>
        public ErrorInfo GetCaseExt(string incomingChannel, string apiName, out CareforceCase output)
        {
            output = null;
            RegistrationInfo registration = RegistrationInfo.Instance;
            var request = new RESTAPICRMCreateCaseExtRequest
            {
                Account = new Account(),
                CaseExchange = new CaseExchange
                {
                    Subject = registration.OptionSelect == null ? "" : registration.OptionSelect.DisplayName,
                    Description = registration.ProblemDescription,
                    IncomingChannel = incomingChannel,
                    Asset = new Asset { SerialNumber = Product.GetSerialNumber(), ProductNumber = Product.GetProductNumber() },
                    Account = new AccountInCaseExchange { Address = new Address { Country = Location.CurrentLocation.CountryCode } },
                    Contact = new List<Contact>
                    {
                        new Contact { FirstName = registration.FirstName, LastName = registration.LastName, PrimaryEmailAddress = registration.Email }
                    }
                }
            };

            string answer = AWSUtil.WebPost(JsonHelper.JsonSerializer(request), apiName);
            if (string.IsNullOrEmpty(answer))
                return new ErrorInfo("No answer from the case service", ErrorCode.TIMEOUT_SFDC, false);

            try
            {
                RESTAPICRMCreateCaseExtResponse response = JsonHelper.JsonDeserialize<RESTAPICRMCreateCaseExtResponse>(answer);
                if (response.FaultItemList != null && response.FaultItemList.Count > 0)
                    return new ErrorInfo(string.Join("; ", response.FaultItemList.Select(f => f.ReturnCode + " " + f.StatusText)), ErrorCode.INVALID_SFCASE, false);
                if (response.CaseExchange == null || string.IsNullOrEmpty(response.CaseExchange.CaseID))
                    return new ErrorInfo("The case service made no case", ErrorCode.INVALID_SFCASE, false);
                output = new CareforceCase { Id = response.CaseExchange.ID, CaseNumber = response.CaseExchange.CaseID, ReturnMessage = response.CaseExchange.MessageDescription };
                return new ErrorInfo("", ErrorCode.SUCCEED, false);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("[SFDCClient] [GetCaseExt] Invalid answer: " + e.Message);
                return new ErrorInfo(e.Message, ErrorCode.INVALID_SFCASE, false);
            }
        }
    }
}
