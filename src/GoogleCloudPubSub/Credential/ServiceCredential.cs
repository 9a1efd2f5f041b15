/*
 * Points the process at a service account key file for the Google client libraries. Activate
 * confirms that the file exists and then sets GOOGLE_APPLICATION_CREDENTIALS for the current
 * process to the file's full path; if the file is missing, it throws FileNotFoundException
 * instead.
 */
using System;
using System.IO;
using System.Threading;
using GoogleCloudPubSub.Model;

namespace GoogleCloudPubSub.Credential
{
	/// <summary>
	/// サービス認証の機能を保持するクラス
	/// </summary>
	internal class ServiceCredential : ICredential
	{
		/// <summary>
		/// Credentialファイル情報を保持するオブジェクト
		/// </summary>
		private readonly FileInfo _credentialFileInfo;
		private const string EnvironmentVariableName = "GOOGLE_APPLICATION_CREDENTIALS";

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="credentialFilePath">Credentialファイルのパス</param>
		internal ServiceCredential(string credentialFilePath)
		{
			this._credentialFileInfo = new FileInfo(credentialFilePath);
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="credentialInfo">認証情報</param>
		internal ServiceCredential(ServiceCredentialInfoModel credentialInfo)
		{
			this._credentialFileInfo = credentialInfo.FileInfo;
		}

		/// <summary>
		/// Credentialのセットアップを行う
		/// </summary>
		/// <param name="ct">実行を中断するか確認するためのオブジェクト</param>
		public void Activate(CancellationToken ct)
		{
			// The variable is process-wide, so activating a second instance with another file
			// replaces the path for every client created afterwards.
			if (this._credentialFileInfo.Exists)
			{
				//環境変数の上書き
				Environment.SetEnvironmentVariable(EnvironmentVariableName, this._credentialFileInfo.FullName,
					EnvironmentVariableTarget.Process);
			}
			else
			{
				throw new FileNotFoundException();
			}
		}
	}
}
