// Plain stand-in for the host application's StlProcessing: reads ASCII and binary STL, writes binary STL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ZenbeLio.VectorMath;

namespace ZenbeLio.PolygonMesh.Processors
{
	public static class StlProcessing
	{
		public static Mesh Load(Stream stream, System.Threading.CancellationToken cancellationToken)
		{
			string path = Path.GetTempFileName();
			using (var file = File.Create(path))
			{
				stream.CopyTo(file);
			}

			var mesh = Load(path);
			File.Delete(path);
			return mesh;
		}

		public static Mesh Load(string path)
		{
			var bytes = File.ReadAllBytes(path);
			var mesh = new Mesh();
			bool binary = bytes.Length >= 84 && 84 + 50 * (long)BitConverter.ToUInt32(bytes, 80) == bytes.Length;
			if (binary)
			{
				uint count = BitConverter.ToUInt32(bytes, 80);
				for (int i = 0; i < count; i++)
				{
					int at = 84 + i * 50 + 12;
					Vector3 Read(int offset) => new Vector3(BitConverter.ToSingle(bytes, offset), BitConverter.ToSingle(bytes, offset + 4), BitConverter.ToSingle(bytes, offset + 8));
					mesh.CreateFace(Read(at), Read(at + 12), Read(at + 24));
				}

				return mesh;
			}

			var points = new List<Vector3>();
			foreach (var line in Encoding.ASCII.GetString(bytes).Split('\n'))
			{
				var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 4 && parts[0] == "vertex")
				{
					points.Add(new Vector3(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
					if (points.Count == 3)
					{
						mesh.CreateFace(points[0], points[1], points[2]);
						points.Clear();
					}
				}
			}

			return mesh;
		}

		private static double Parse(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

		/// <summary>Writes the triangles of the meshes, each moved by its matrix, as one binary STL.</summary>
		public static void Save(IEnumerable<(Mesh mesh, Matrix4X4 matrix)> meshes, string path)
		{
			using var stream = new MemoryStream();
			using var writer = new BinaryWriter(stream);
			writer.Write(new byte[80]);
			writer.Write(0u);
			uint count = 0;
			foreach (var (mesh, matrix) in meshes)
			{
				foreach (var face in mesh.Faces)
				{
					writer.Write(new byte[12]);
					foreach (var index in new[] { face.v0, face.v1, face.v2 })
					{
						var p = Vector3.Transform(mesh.Vertices[index].AsVector3(), matrix);
						writer.Write((float)p.X);
						writer.Write((float)p.Y);
						writer.Write((float)p.Z);
					}

					writer.Write((ushort)0);
					count++;
				}
			}

			writer.Seek(80, SeekOrigin.Begin);
			writer.Write(count);
			writer.Flush();
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, stream.ToArray());
		}
	}
}
