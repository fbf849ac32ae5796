// Plain stand-in for the host application's AssetManager: where scene assets are fetched from and published to (here only the local assets folder), and mcx files stored.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZenbeLio.DataConverters3D
{
	public class AssetManager
	{
		public virtual Task AcquireAsset(string sha1PlusExtension, CancellationToken cancellationToken, Action<double, string> progress)
		{
			return Task.CompletedTask;
		}

		public virtual Task PublishAsset(string assetName, CancellationToken cancellationToken, Action<double, string> progress)
		{
			return Task.CompletedTask;
		}

		/// <summary>Saves the design's assets, then the design as an mcx (JSON) file in the assets folder; returns its path.</summary>
		public async Task<string> StoreMcx(IObject3D object3D, bool publishAfterSave)
		{
			await object3D.PersistAssets(null, publishAfterSave, false);
			string mcxPath = Path.Combine(Object3D.AssetsPath, Guid.NewGuid().ToString("N") + ".mcx");
			File.WriteAllText(mcxPath, Object3DFile.ToJson(object3D));
			return mcxPath;
		}
	}

	public static class AssetObject3D
	{
		/// <summary>The asset manager the program uses; a plug-in may replace it.</summary>
		public static AssetManager AssetManager { get; set; } = new AssetManager();
	}
}
