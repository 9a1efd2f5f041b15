/*
 * Turns the controller option string into validated connection settings, and then into the
 * PubSubOptionModel that the Pub/Sub library consumes. SetControllerOption runs one getter per key
 * in a fixed order. Each getter returns the value, returns a default for a blank optional key, or
 * throws ArgumentException or FileNotFoundException. A bad string therefore stops partway, and the
 * properties assigned before the failing key keep their new values. RefreshToken is read after
 * CredentialType because its check depends on the type. GetPubSubOption reads
 * CredentialFile.FullName, so it needs a prior successful SetControllerOption.
 */
using GoogleCloudPubSub.Model;
using ORiN2.CAO.Provider.Utility;
using System;
using System.IO;

namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// ControllerOption文字列クラス
    /// </summary>
    internal class ControllerOption
    {
        /// <summary>
        /// CredentialType値プロパティ
        /// </summary>
        internal Constant.CredentialTypeEnum CredentialType { get; private set; }

        /// <summary>
        /// CredentialFile値プロパティ
        /// </summary>
        internal FileInfo CredentialFile { get; private set; }

        /// <summary>
        /// OAuth認証時に使用するリフレッシュトークンプロパティ
        /// </summary>
        internal string RefreshToken { get; private set; }

        /// <summary>
        /// Google CloudPlatform上のプロジェクトIDプロパティ
        /// </summary>
        internal string ProjectId { get; private set; }

        /// <summary>
        /// HTTPプロキシを使用するかどうかのプロパティ
        /// </summary>
        internal bool UseProxy { get; private set; }

        /// <summary>
        /// HTTPプロキシのURIプロパティ
        /// </summary>
        internal string ProxyUri { get; private set; }

        /// <summary>
        /// CAOのイベント通知機能を使用しない(true)、する(false)プロパティ
        /// </summary>
        internal bool EventDisable { get; private set; }

        /// <summary>
        /// ControllerOptionをセットする
        /// </summary>
        /// <param name="bstrOption"></param>
        internal void SetControllerOption(string bstrOption)
        {
            // Each key's value is handed to its own getter, which decides whether a blank value
            // means a default or an error.
            var parser = new OptionStringParser(bstrOption);

            // 認証方法を取得する
            this.CredentialType = GetCredentialType(parser[Constant.ControllerOptionKey.CredentialType]);

            // 認証ファイルを取得する
            this.CredentialFile = GetCredentialFile(parser[Constant.ControllerOptionKey.CredentialFile]);

            // リフレッシュトークンを取得する
            this.RefreshToken = GetRefreshToken(parser[Constant.ControllerOptionKey.RefreshToken], this.CredentialType);

            // Google CloudPlatform上のプロジェクトIDを取得する
            this.ProjectId = GetProjectId(parser[Constant.ControllerOptionKey.ProjectId]);

            // HTTPプロキシを使用するかどうか
            this.UseProxy = GetUseProxy(parser[Constant.ControllerOptionKey.UseProxy]);

            // 使用するHTTPプロキシのURI
            this.ProxyUri = GetProxyUri(parser[Constant.ControllerOptionKey.ProxyUri]);

            // CAOのイベント機能を使用しないかどうか
            this.EventDisable = GetEventDisable(parser[Constant.ControllerOptionKey.EventDisable]);
        }

        /// <summary>
        /// PubSubOptionModelを取得する
        /// </summary>
        /// <returns>ControllerOptionから生成したPubSubOptionModel</returns>
        internal PubSubOptionModel GetPubSubOption()
        {
            var projectId = this.ProjectId;

            var proxyModel = new ProxySettingModel(this.UseProxy, this.ProxyUri);

            CredentialInfoModel credentialInfo;
            // Only the two enum members can be stored here, because GetCredentialType throws for
            // anything else, so the else branch is the OAuth case.
            if (this.CredentialType == Constant.CredentialTypeEnum.ServiceCredential)
            {
                var serviceCredentialInfo = new ServiceCredentialInfoModel(this.CredentialFile.FullName);
                credentialInfo = new CredentialInfoModel(serviceCredentialInfo);
            }
            else
            {
                // The OAuth model gets the same credential file plus the refresh token, which
                // GetRefreshToken required to be non-blank for this type.
                var oAuthCredentialInfo = new OAuthCredentialInfoModel(this.CredentialFile.FullName, this.RefreshToken);
                credentialInfo = new CredentialInfoModel(oAuthCredentialInfo);
            }

            return new PubSubOptionModel(projectId, proxyModel, credentialInfo);
        }

        /// <summary>
        /// Accepts only the text "0" or "1". Non-numeric text such as "abc" fails TryParse, and "2"
        /// falls to the discard arm; both throw ArgumentException.
        /// </summary>
        private static Constant.CredentialTypeEnum GetCredentialType(string param)
        {
            if (!int.TryParse(param, out var tmpCredentialType))
            {
                throw new ArgumentException();
            }

            return tmpCredentialType switch
            {
                (int)Constant.CredentialTypeEnum.ServiceCredential => Constant.CredentialTypeEnum.ServiceCredential,
                (int)Constant.CredentialTypeEnum.OAuthCredential => Constant.CredentialTypeEnum.OAuthCredential,
                _ => throw new ArgumentException(),
            };
        }

        /// <summary>
        /// The file must exist at the moment options are set. FileInfo's constructor itself rejects
        /// a null or empty path with its own exception before the Exists check runs.
        /// </summary>
        private static FileInfo GetCredentialFile(string param)
        {
            var tmpCredentialFile = new FileInfo(param);

            if (!tmpCredentialFile.Exists)
            {
                throw new FileNotFoundException();
            }

            return tmpCredentialFile;
        }

        /// <summary>
        /// A missing token is an error only for OAuth. For service credentials the value is passed
        /// through unchanged, blank or not.
        /// </summary>
        private static string GetRefreshToken(string param, Constant.CredentialTypeEnum credentialType)
        {
            if (credentialType == Constant.CredentialTypeEnum.OAuthCredential
                && string.IsNullOrWhiteSpace(param))
            {
                throw new ArgumentException();
            }

            return param;
        }

        /// <summary>
        /// The project ID has no default: a blank or whitespace value throws ArgumentException.
        /// </summary>
        private static string GetProjectId(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                throw new ArgumentException();
            }

            return param;
        }

        /// <summary>
        /// A blank value means the default of true. Otherwise bool.TryParse accepts "true" or
        /// "false" in any letter case, and text such as "1" throws.
        /// </summary>
        private static bool GetUseProxy(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return Constant.ControllerOptionDefault.UseProxy;
            }

            if (!bool.TryParse(param, out var tmpUseProxy))
            {
                throw new ArgumentException();
            }

            return tmpUseProxy;
        }

        /// <summary>
        /// The URI is stored as given, with no check even when UseProxy is true, and
        /// ProxySettingModel receives it as is.
        /// </summary>
        private static string GetProxyUri(string param)
        {
            return param;
        }

        /// <summary>
        /// Same rule as GetUseProxy but with a default of false, so event notification stays on
        /// unless the key is set to "true".
        /// </summary>
        private static bool GetEventDisable(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return Constant.ControllerOptionDefault.EventDisable;
            }

            if (!bool.TryParse(param, out var tmpEventDisable))
            {
                throw new ArgumentException();
            }

            return tmpEventDisable;
        }
    }
}
