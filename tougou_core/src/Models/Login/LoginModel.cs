/*
 * Plain data holder for login state: plain and encrypted credentials, certificate, identifiers,
 * deal count, brand, relogin limit and logo name, with no logic.
 */
using System;
using QuaviVex.SystemManager;
namespace tougou_core.Models.Login
{
    public class LoginModel
    {
        // ログインID
        public string UserName { get; set; }

        // 暗号化されたログインID
        public string EncryptedUserName { get; set; }

        // 暗号化されたパスワード
        public string EncryptedPassword { get; set; }

        public string Certificate { get; set; }

        // 外部ユニークkey
        public string ExternalUniqueID { get; set; }

        /// <summary>
        /// Stores a System.Type rather than an object instance.
        /// </summary>
        public Type NextPage { get; set; }

        // 成約件数
        public int DealCount { get; set; }

        // ブランドコード
        public string BrandCode { get; set; }

        // ログインを保持する日時の制限
        public int NumberDateRelogin { get; set; }

        // ユーザーシステム（ロゴ画像の名前）
        public string UserSystem { get; set; }
    }
}
