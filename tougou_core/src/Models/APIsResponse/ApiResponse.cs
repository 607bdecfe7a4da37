using System.Collections.Generic;
using Newtonsoft.Json;

namespace tougou_core.Models.APIsResponse
{
    /// <summary>
    /// TData gives the shape of returnValue for each endpoint. An absent returnValue leaves it at
    /// its default, which is null for classes.
    /// </summary>
    public class APIResponse<TData>
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// 後続処理で使用される値
        /// </summary>
        [JsonProperty("returnValue")]
        public TData ReturnValue { get; set; }
    }

    /// <summary>
    /// ForUログイン用のレスポンス共通クラス
    /// </summary>
    public class ForULoginApiResponse
    {
        /// <summary>
        /// 認証済みトークン（Headerに混入）
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// メンテナンス中のURLを含むアップデートアプリアドレス
        /// </summary>
        [JsonProperty("maintenance_api")]
        public string MaintenanceApi { get; set; }

        /// <summary>
        /// トップ画面URL（お知らせ画面ではない）
        /// </summary>
        [JsonProperty("top_url")]
        public string TopUrl { get; set; }

        /// <summary>
        /// ログアウトURL（URLを含む文章）
        /// </summary>
        [JsonProperty("logout_str")]
        public string LogoutStr { get; set; }

        /// <summary>
        /// API結果タイトル
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// API結果詳細
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; }

        /// <summary>
        /// 台帳数
        /// </summary>
        [JsonProperty("deal_count")]
        public int DealCount { get; set; }

        /// <summary>
        /// Push通知ユニークkey
        /// </summary>
        [JsonProperty("push_unique_id")]
        public string PushUniqueID { get; set; }

        /// <summary>
        /// ブランドコード
        /// </summary>
        [JsonProperty("brand_code")]
        public string BrandCode { get; set; }
    }

    /// <summary>
    /// ForU専用ログイン
    /// </summary>
    public class ForUSetDealResponse
    {
        /// <summary>
        /// 認証済みトークン（Headerに混入）
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// トップ画面URL（デフォルトはお知らせ画面のURL、
        /// 選択解約済みの場合は選択解約済みのトップ画面URL）
        /// </summary>
        [JsonProperty("top_url")]
        public string TopUrl { get; set; }

        /// <summary>
        /// API結果タイトル
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// API結果詳細
        /// </summary>
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

    /// <summary>
    /// PW/WSログイン用のレスポンス共通クラス
    /// </summary>
    public class PWLoginApiResponse
    {
        /// <summary>
        /// 認証済みトークン（Headerに混入）
        /// </summary>
        [JsonProperty("certificate")]
        public string Certificate { get; set; }

        /// <summary>
        /// API結果タイトル
        /// </summary>
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// API結果メッセージ
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// ブランドコード
        /// </summary>
        [JsonProperty("brand_code")]
        public string BrandCode { get; set; }
    }

    /// <summary>
    /// Uses the same message and config_value keys as VersionModel. Missing keys deserialize to
    /// null.
    /// </summary>
    public class PageConfig
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("config_value")]
        public string ConfigValue { get; set; }
    }

    /// <summary>
    /// メール変更のレスポンス
    /// </summary>
    public class ChangeEmailApiResponse
    {
        /// <summary>
        /// Only message is bound, and it is null if the server omits it.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// メールアドレスで契約者IDを取得するAPIのレスポンス
    /// </summary>
    public class GetListContractApiResponse
    {
        /// <summary>
        /// 契約者ID一覧
        /// </summary>
        [JsonProperty("contract_ids")]
        public List<string> ContractIds { get; set; }

        /// <summary>
        /// API結果メッセージ
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// OTP取得APIのレスポンス
    /// </summary>
    public class GetOtpApiResponse
    {
        /// <summary>
        /// API結果メッセージ
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// Only message is read; other keys in the response are ignored by default.
    /// </summary>
    public class OTPResetPasswordAPIResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// list_resource is kept as a raw string, and any structure inside it is not parsed here.
    /// </summary>
    public class ResourceVersionApiResponse
    {
        [JsonProperty("list_resource")]
        public string ListResource { get; set; }
    }

    /// <summary>
    /// ユーザー情報取得APIのレスポンス
    /// </summary>
    public class UserInforData
    {
        /// <summary>
        /// 外部ユニークID
        /// </summary>
        [JsonProperty("external_unique_id")]
        public string ExternalUniqueID;

        /// <summary>
        /// ユーザー名
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// pcアドレス
        /// </summary>
        [JsonProperty("email")]
        public UserInforEmail Email;

        /// <summary>
        /// 電話番号
        /// </summary>
        [JsonProperty("phone")]
        public UserInforPhone Phone;

        /// <summary>
        /// ブランドタイプ
        /// </summary>
        [JsonProperty("brand_type")]
        public string BrandType;

        /// <summary>
        /// API結果メッセージ
        /// </summary>
        [JsonProperty("message")]
        public string Message;

        /// <summary>
        /// ログインを保持する日時多数
        /// </summary>
        [JsonProperty("number_date_relogin")]
        public int NumberDateRelogin;
    }

    /// <summary>
    /// Newtonsoft binds public fields too, so these fields need no property accessors. Both keys
    /// are optional and default to null.
    /// </summary>
    public class UserInforEmail
    {
        /// <summary>
        /// pcアドレス
        /// </summary>
        [JsonProperty("pc")]
        public string PCEmail;

        /// <summary>
        /// mobileアドレス
        /// </summary>
        [JsonProperty("mb")]
        public string MobileEmail;
    }

    /// <summary>
    /// Reuses the pc and mb keys of the email object, so pc here holds the fixed-line number.
    /// </summary>
    public class UserInforPhone
    {
        /// <summary>
        /// 固定電話番号
        /// </summary>
        [JsonProperty("pc")]
        public string FixedPhoneNumber;

        /// <summary>
        /// mobile電話番号
        /// </summary>
        [JsonProperty("mb")]
        public string MobilePhoneNumber;
    }
    
    /// <summary>
    /// Has the same JSON shape as APIResponse&lt;ReturnValue&gt;, so either type can read the
    /// version response.
    /// </summary>
    public class VersionApiResponse
    {
        /// <summary>
        /// 処理結果
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// 後続処理で使用される値
        /// </summary>
        [JsonProperty("returnValue")]
        public ReturnValue Value { get; set; }
    }

    /// <summary>
    /// Holds title and detail from returnValue. Both stay null when the server omits them.
    /// </summary>
    public class ReturnValue
    {
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("detail")]
        public string Detail { get; set; }
    }

    /// <summary>
    /// Uses the same keys as PageConfig; config_value carries the page URL to navigate to.
    /// </summary>
    public class VersionModel
    {
		/// <summary>
		/// API結果メッセージ
		/// </summary>
		[JsonProperty("message")]
		public string Message { get; set; }

		/// <summary>
		/// 遷移するページURLの値
		/// </summary>
		[JsonProperty("config_value")]
		public string ConfigValue { get; set; }
    }
}
