/*
 * Obtains OAuth access tokens for Pub/Sub calls from a refresh token and a client secrets file
 * whose installed section holds the client id and secret. Activate only confirms the file exists.
 * GetAccessTokenAsync posts the refresh token with the file's client id and secret to the token
 * endpoint and keeps the returned token for 45 minutes, judged by the local clock.
 * GetUserCredentialAccessTokenAsync is a separate route: it builds a library UserCredential once
 * from the same file and lets it manage refreshes. Token requests go through a handler supplied by
 * the caller, so that handler's proxy settings apply to them.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using GoogleCloudPubSub.Model;
using Newtonsoft.Json;

namespace GoogleCloudPubSub.Credential
{
	/// <summary>
	/// OAuth認証の機能を保持するクラス
	/// </summary>
	internal class OAuthCredential : ICredential
	{
		/// <summary>
		/// Credentialファイル情報を保持するオブジェクト
		/// </summary>
		private readonly FileInfo _credentialFileInfo;
		/// <summary>
		/// リフレッシュトークン（認証情報呼び出しの引数で指定された値）
		/// </summary>
		private readonly string _refreshToken;

		/// <summary>
		/// Credentialから生成したUserCredential
		/// （UserCredentialはOAuth認証情報から作成した認証情報）
		/// </summary>
		private UserCredential _userCredential;

		/// <summary>
		/// アクセストークン取得に使用する<see cref="System.Net.Http.HttpClient"/>
		/// </summary>
		private readonly HttpClient _httpClient;
		/// <summary>
		/// アクセストークン
		/// </summary>
		private string _accessToken;
		/// <summary>
		/// アクセストークンを取得した日時
		/// </summary>
		private System.DateTime _accessTokenUpdateTime;
		/// <summary>
		/// アクセストークンの有効期限
		/// </summary>
		private readonly int _accessTokenExpireIn = 45 * 60; //expires_in(3600s)より短く

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="oAuthCredential">認証情報</param>
		/// <param name="httpClientHandler"><see cref="HttpClient"/>構築用の<see cref="HttpClientHandler"/></param>
		internal OAuthCredential(OAuthCredentialInfoModel oAuthCredential,
			HttpClientHandler httpClientHandler)
		{
			this._credentialFileInfo = oAuthCredential.FileInfo;
			this._refreshToken = oAuthCredential.RefreshToken;
			this._httpClient = new HttpClient(httpClientHandler);
			// MinValue makes the first GetAccessTokenAsync see an elapsed time far above 2700
			// seconds, so the first call always requests a token.
			this._accessTokenUpdateTime = System.DateTime.MinValue;
		}

		/// <summary>
		/// Credentialのセットアップを行う
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		public void Activate(CancellationToken ct)
		{
			// Only the file's presence is checked here; its content is first read when a token is
			// requested, so malformed JSON fails then, not at activation.
			if (!_credentialFileInfo.Exists)
				throw new FileNotFoundException();
		}

		/// <summary>
		/// OAuth認証情報から<see cref="UserCredential"/>を作成する
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>作成した<see cref="UserCredential"/></returns>
		private async Task<UserCredential> GetUserCredentialAsync(CancellationToken ct)
		{
			FileStream fileStream;
			GoogleAuthorizationCodeFlow flow;
			using (fileStream = new FileStream(_credentialFileInfo.FullName, FileMode.Open, FileAccess.Read))
			{
				// The flow keeps tokens in a FileDataStore in the credentials file's own
				// directory; the true argument takes that path as given instead of placing it
				// under the user's application data folder.
				flow = new GoogleAuthorizationCodeFlow(new
					GoogleAuthorizationCodeFlow.Initializer
					{
						ClientSecrets = GoogleClientSecrets.FromStream(fileStream).Secrets,
						Scopes = new[]
						{
							@"https://www.googleapis.com/auth/cloud-platform",
							@"https://www.googleapis.com/auth/pubsub"
						},
						DataStore = new FileDataStore(this._credentialFileInfo.DirectoryName, true)
					});
			}

			//リフレッシュトークンを含めGoogleAuthorizationCodeFlowの中に入れられるようにする
			var tokenResponse = new TokenResponse
			{
				RefreshToken = this._refreshToken
			};

			// The credential is seeded with only the refresh token under the fixed user id "user",
			// so the access-token call below has to refresh to get a token, and a refresh failure
			// surfaces here.
			var credential = new UserCredential(flow, "user", tokenResponse);

			//関数内で内部的に変数を書き換えるのでawaitのみで

			//Nugetで入れたアクセストークン取得関数
			await credential.GetAccessTokenForRequestAsync(null, ct).ConfigureAwait(false);

			return credential;
		}

		/// <summary>
		/// リフレッシュトークンを用いてアクセストークンを取得してくる非同期操作
		/// </summary>
		/// <returns>アクセストークン</returns>
		private async Task<string> RequestAccessTokenAsync(CancellationToken ct)
		{
			//認証用ファイルの情報を取り出す
			var oauthInfo = GetOAuthCredentialInfo();

			// The client id and secret are read from the file on every request, so edits to the
			// file take effect on the next refresh.
			var content = new FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("refresh_token", this._refreshToken),
				new KeyValuePair<string, string>("client_id", oauthInfo.installed.client_id),
				new KeyValuePair<string, string>("client_secret", oauthInfo.installed.client_secret),
				new KeyValuePair<string, string>("grant_type", "refresh_token")
			});

			HttpRequestMessage postAccessToken = new HttpRequestMessage(HttpMethod.Post, @"https://oauth2.googleapis.com/token");
			postAccessToken.Content = content;

			//アクセストークン取得要求
			HttpResponseMessage response = await this._httpClient.SendAsync(postAccessToken, ct);
			// A non-success status throws HttpRequestException before the token or its timestamp
			// is updated, so the next call tries again.
			response.EnsureSuccessStatusCode();


			string responseText = await response.Content.ReadAsStringAsync();
			// expires_in is not consulted; freshness is judged only by the fixed 2700-second
			// window in GetAccessTokenAsync.
			AccessTokenInfoModel accessTokenInfo = JsonConvert.DeserializeObject<AccessTokenInfoModel>(responseText);

			//下記用にアクセストークンを取得した日時を更新
			this._accessTokenUpdateTime = System.DateTime.Now;

			//取得したアクセストークンを返却する
			return accessTokenInfo.access_token;
		}

		/// <summary>
		/// Credential情報を取り出す
		/// </summary>
		/// <returns>Credential情報</returns>
		private OAuthCredentialFileModel GetOAuthCredentialInfo()
		{
			OAuthCredentialFileModel oauthInfo;

			using (FileStream fileStream = new FileStream(_credentialFileInfo.FullName, FileMode.Open, FileAccess.Read))
			using (StreamReader reader = new StreamReader(fileStream))
			{
				//クライアントIDやクライアントシークレットといった情報はファイルから取ってる。
				oauthInfo = JsonConvert.DeserializeObject<OAuthCredentialFileModel>(reader.ReadToEnd());
			}

			// DeserializeObject gives null for empty content or a literal null; a model whose
			// Installed fields are all null is returned in that case.
			if (oauthInfo == null)
			{
				oauthInfo = new OAuthCredentialFileModel();
				oauthInfo.installed = new Installed();
			}

			return oauthInfo;
		}

		/// <summary>
		/// OAuth認証用のファイル・リフレッシュトークンからUserCredentialを生成してアクセストークンを取得
		/// メンバのUserCredentialがない場合はGetUserCredentialAsyncを呼んで生成する
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>アクセストークン</returns>
		internal async Task<string> GetUserCredentialAccessTokenAsync(CancellationToken ct)
		{
			//ユーザー認証情報を一度だけ作成する（ファイルIOあるため）
			if (this._userCredential == null)
			{
				// If building fails, the field stays null and the next call starts again from the
				// file.
				this._userCredential = await GetUserCredentialAsync(ct).ConfigureAwait(false);
			}

			// This path leaves refreshing to the library credential and never touches _accessToken
			// or its timestamp, which belong to GetAccessTokenAsync.
			return await this._userCredential.GetAccessTokenForRequestAsync(null, ct).ConfigureAwait(false);
		}


		/// <summary>
		/// 前に取ってきたアクセストークンが有効期限内なら使い回す。
		/// アクセストークンをGoogleAPIから取得して返却
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		/// <returns>アクセストークン</returns>
		internal async Task<string> GetAccessTokenAsync(CancellationToken ct)
		{
			//前回のアクセストークン取得日時との差を求める
			var diff_time = System.DateTime.Now - this._accessTokenUpdateTime;

			//差が上限(アクセストークンの有効期限)を超えていたらアクセストークンを取りに行く
			if (this._accessTokenExpireIn < diff_time.TotalSeconds)
				this._accessToken = await this.RequestAccessTokenAsync(ct);

			// With the 2700-second window, a call 30 minutes after the last fetch sees 1800
			// seconds and reuses the token, while a call at 46 minutes sees 2760 and fetches a new
			// one; at exactly 2700 seconds the strict comparison still reuses the token.
			return this._accessToken;
		}
	}
}
