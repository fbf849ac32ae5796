// Plain stand-in for the host application's ProjectFileHandler: unpacks a project archive and lists its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZenbeLio.MatterControl.DataStorage;

namespace ZenbeLio.MatterControl
{
	public static class ProjectFileHandler
	{
		public static List<PrintItem> ImportFromProjectArchive(string archivePath)
		{
			if (!File.Exists(archivePath))
			{
				return null;
			}

			var folder = Path.Combine(Path.GetTempPath(), "ZenbeLio", "Projects", Guid.NewGuid().ToString("N"));
			ZipFile.ExtractToDirectory(archivePath, folder);
			return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
				.Select(f => new PrintItem { FileLocation = f })
				.ToList();
		}
	}
}
