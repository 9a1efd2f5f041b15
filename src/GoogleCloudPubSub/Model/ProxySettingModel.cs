namespace GoogleCloudPubSub.Model
{
	/// <summary>
	/// プロキシ設定用に値を保持するモデル
	/// </summary>
	internal class ProxySettingModel
	{
		/// <summary>
		/// プロキシを使用するか
		/// </summary>
		internal bool UseProxy { get; private set; }

		/// <summary>
		/// プロキシサーバーのURI
		/// </summary>
		internal string ProxyUri { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="useProxy">プロキシを使用するかどうか</param>
		public ProxySettingModel(bool useProxy)
		{
			this.UseProxy = useProxy;
			// An empty URI tells SetProxy to use the system proxy.
			this.ProxyUri = string.Empty;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="useProxy">プロキシを使用するかどうか</param>
		/// <param name="proxyUri">プロキシサーバの名前、IPアドレスまたはURIを含む文字列</param>
		public ProxySettingModel(bool useProxy, string proxyUri)
		{
			this.UseProxy = useProxy;
			this.ProxyUri = proxyUri;
		}
	}
}
