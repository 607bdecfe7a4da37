/*
 * Checks a customer number and turns it into a password or username reset link. The constructor
 * registers a single rule that only accepts numbers whose first character is T, K, P (either case)
 * or a digit. ProcessResetPasssword reads the outcome of that rule and picks a link from the first
 * character.
 */
using QuaviVex.CustomValidationLib;
using System;
using System.Text.RegularExpressions;
using tougou_core.Models;

namespace tougou_core.ViewModels
{
    public class ResetPasswordViewModel : ValidationBindableBase
    {
        ResetPasswordModel Model = new ResetPasswordModel();
        private ValidationService<ResetPasswordViewModel> _validationService;

        public string CustomerNo { get => Model.CustomerNo; set => SetProperty(ref Model.CustomerNo, value); }
        public ValidationService<ResetPasswordViewModel> ValidationService { get => _validationService; set => SetProperty(ref _validationService, value); }
        public RuleCustomRegex CustomerNoFormat { get; }

        public ResetPasswordViewModel()
        {
            ValidationService = new ValidationService<ResetPasswordViewModel>(this, true);

            // Only the first character is tested, so "T123" and "9x" pass while "A1" fails; the
            // rest of the string is not checked.
            var validRegexPattern = "^(t|T|k|K|p|P|[0-9])";
            CustomerNoFormat = ValidationService.Add<RuleCustomRegex>((e) => new RuleCustomRegex(nameof(CustomerNo), validRegexPattern));
        }

        public string ProcessResetPasssword(bool isForgetUsername)
        {
            string resessResetPassLink = "";

            // An invalid number, or a valid one matching neither branch below, returns the empty
            // string.
            if (ValidationService.IsValid)
            {
                // T and K numbers get one of two fixed pages, chosen by isForgetUsername, with no
                // customer number attached.
                if (CustomerNo.StartsWith("T") || CustomerNo.StartsWith("K") || CustomerNo.StartsWith("t") || CustomerNo.StartsWith("k"))
                {
                    resessResetPassLink = isForgetUsername
                                        ? "https://my.account-portal.example/mypage/InformID/Identify?tcd=foru0001"
                                        : "https://my.account-portal.example/mypage/ChgPass/Identify?tcd=foru0001";
                }
                else if (CustomerNo.StartsWith("P") || CustomerNo.StartsWith("p") || Regex.IsMatch(CustomerNo, "^\\d"))
                {
                    // Every P or p is removed, not only the leading one, so "P12P3" becomes
                    // "123"; digit-led numbers pass through unchanged.
                    var customerNo = CustomerNo.Replace("P", "").Replace("p", "");
                    // This is the only branch that puts the customer number into the link, and it
                    // ignores isForgetUsername.
                    resessResetPassLink = "https://water-service.example/mypage/authenticate/forget_password" + "?customer_no=" + customerNo;
                }
            }

            return resessResetPassLink;
        }
    }
}
