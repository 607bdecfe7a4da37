using Newtonsoft.Json;

namespace tougou_core.Models.APIsResponse.UserInforResponse
{
	/// <summary>
	/// Reads the OTP from the JSON key token, so that key name must stay.
	/// </summary>
	public class OTPInfoData
	{
		/// <summary>
		/// ワンタイムパスワード
		/// </summary>
		[JsonProperty("token")]
		public string OTP;

		/// <summary>
		/// API結果メッセージ
		/// </summary>
		[JsonProperty("message")]
        public string Message;
    }
}
