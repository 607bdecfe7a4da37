/*
 * Reads a ForU login's contracts a page at a time and chooses one, through the foruAuthApi
 * endpoints under the configured base URL. GetListDeal and SetDealAsync each post a form through
 * Call. Call turns a network failure, or a reply whose result is not OK, into an error
 * ResultModel, and otherwise hands back returnValue for its caller to convert. The page count
 * comes from the deal_count value in local storage, not from these replies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaviVex.LocalStorageLib;
using tougou_core.Common.Utils;
using tougou_core.Models;
using tougou_core.Models.APIsResponse;
using tougou_core.Services;

namespace tougou_core.ViewModels
{
    /// <summary>
    /// The contracts of a ForU login, 30 a page, and the choice of one of them.
    /// </summary>
    public class PagingContractViewModel
    {
        public const int PAGE_SIZE = 30;

        /// <summary>One page of deals (from 1); an error carries the server's message.</summary>
        public async Task<ResultModel> GetListDeal(int page)
        {
            var form = ApiRequest.Form();
            form["page"] = page.ToString();
            var answer = await Call("Deals", form);
            return answer.GetError() ? answer : new ResultModel(false, ((JToken)answer.GetDataResult()).ToObject<List<DealInfo>>());
        }

        public int GetTotalDeal()
        {
            var local = new LocalStorage();
            local.Load("deal_count");
            // A load error or a non-numeric value counts as zero deals.
            return local.ErrorCode == 0 && int.TryParse(local.Result.Value, out var count) ? count : 0;
        }

        public int GetTotalPages()
        {
            // Rounds up: 61 deals give (61 + 29) / 30 = 3 pages, and zero deals give 0 pages.
            return (GetTotalDeal() + PAGE_SIZE - 1) / PAGE_SIZE;
        }

        /// <summary>Chooses the deal; the result carries the new token.</summary>
        public async Task<ResultModel> SetDealAsync(string dealNo)
        {
            var form = ApiRequest.Form();
            form["deal_no"] = dealNo;
            var answer = await Call("SetDeal", form);
            return answer.GetError() ? answer : new ResultModel(false, ((JToken)answer.GetDataResult()).ToObject<ForUSetDealResponse>());
        }

        async Task<ResultModel> Call(string api, System.Collections.Specialized.NameValueCollection form)
        {
            var result = await ApiRequest.Create(Configuration.AppSetting.Config.baseUrl + "/foruAuthApi/api/" + api, form).Run<JObject>();
            if (result.HasErrors)
            {
                return new ResultModel(true, new ErrorMessage { Message = ApiRequest.NETWORK_ERROR });
            }
            // The reply's result field must be the string OK; a missing field reads as null and
            // counts as an error.
            if ((string)result.Target["result"] != "OK")
            {
                // The server's detail text, or an empty message when returnValue or detail is
                // absent.
                return new ResultModel(true, new ErrorMessage { Message = (string)result.Target["returnValue"]?["detail"] ?? "" });
            }
            return new ResultModel(false, result.Target["returnValue"]);
        }
    }
}
