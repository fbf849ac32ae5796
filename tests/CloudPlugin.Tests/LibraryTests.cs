/*
 * Drives the cloud library through the application's own library API and checks each effect in
 * Server.Data or on disk. Each test creates a user with Start and signs in. Open and Reload call
 * Load and then use Pump to wait for the container's ContentChanged event, so Items and
 * ChildContainers reflect the server before any assertion reads them. The cases cover adding,
 * renaming, moving, opening, saving and removing items and collections, an upload the server
 * refuses, mesh assets stored under their SHA-1 hash, and a design read back under a second user
 * data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;
using ZenbeLio.DataConverters3D;
using ZenbeLio.MatterControl;
using ZenbeLio.MatterControl.DataStorage;
using ZenbeLio.MatterControl.Library;
using ZenbeLio.MatterControl.Library.Widgets;
using ZenbeLio.PolygonMesh;
using ZenbeLio.VectorMath;
using static CloudPlugin.Tests.CloudHost;

namespace CloudPlugin.Tests
{
	public class LibraryTests
	{
		/// <summary>
		/// Blocks on the GetContainer task and casts the result, so a link that yields any other
		/// container type throws here; the container is loaded once before it is returned.
		/// </summary>
		private static CloudLibraryWritableContainer Open(ILibraryContainerLink link)
		{
			var container = (CloudLibraryWritableContainer)link.GetContainer(null).Result;
			Reload(container);
			return container;
		}

		private static void Reload(ILibraryContainer container)
		{
			bool loaded = false;
			// The handler is attached before Load so that an event raised during Load is still
			// caught; it is never detached, so each Reload of the same container adds one more
			// handler.
			container.ContentChanged += (s, e) => loaded = true;
			container.Load();
			Pump(() => loaded, "the collection to load");
		}

		private static ILibraryContainerLink Root(string name)
		{
			// Returns null when the root has no child with that name; the first test relies on
			// this before sign-in.
			var root = ApplicationController.Instance.Library.RootLibaryContainer;
			root.Load();
			return root.ChildContainers.FirstOrDefault(c => c.Name == name);
		}

		[Fact]
		public void C8_BrowseAndChangeTheUsersCollections()
		{
			var user = Start();
			Assert.Null(Root("My Library"));
			SignIn(user.Name, user.Password);
			var library = Open(Root("My Library"));
			Assert.Empty(library.Items);

			// add a file: it is uploaded and listed
			string model = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "part.stl");
			// The file is a text STL with no facets, and the same text must come back when it is
			// read at the end of the first test.
			File.WriteAllText(model, "solid part\nendsolid part\n");
			bool uploaded = false;
			// The upload is treated as finished when ItemContentChanged fires; Reload then fetches
			// the listing that Single reads.
			library.ItemContentChanged += (s, e) => uploaded = true;
			library.Add(new[] { new FileSystemFileItem(model) });
			Pump(() => uploaded, "the upload");
			Reload(library);
			var item = (CloudLibraryItem)library.Items.Single();
			Assert.Equal("part.stl", item.Name);

			// collections: create, rename, remove
			library.Add(new[] { new CreateFolderItem { Name = "Prints" } });
			Pump(() => library.ChildContainers.Any(c => c.Name == "Prints"), "the new collection");
			// Single holds only because the new library had no collections before "Prints" was
			// added.
			var folder = library.ChildContainers.Single();
			library.Rename(folder, "Done");
			// The rename is checked in Server.Data under folder.ID, so a container's ID is the
			// server's collection key; an item's ID is likewise the server's item key.
			Pump(() => Server.Data.Collections[folder.ID].Name == "Done", "the renamed collection");

			// items: rename, move, open, save back, remove
			library.Rename(item, "renamed.stl");
			Pump(() => Server.Data.Items[item.ID].Name == "renamed.stl", "the renamed item");
			var sub = Open(folder);
			// Move is called on the destination container, sub, and is given the container that
			// currently holds the item.
			sub.Move(new[] { item }, library);
			Pump(() => Server.Data.Collections[folder.ID].ItemKeys.Contains(item.ID), "the moved item");
			Reload(sub);
			item = (CloudLibraryItem)sub.Items.Single();
			// Deleting the cached copy means the content asserted below has to be fetched again by
			// GetStream.
			File.Delete(item.AssetPath);
			using (var stream = item.GetStream(null).Result)
			{
				Assert.Equal("solid part\nendsolid part\n", new StreamReader(stream.Stream).ReadToEnd());
			}

			uploaded = false;
			sub.ItemContentChanged += (s, e) => uploaded = true;
			// Save returns a Task and is waited on. The saved Object3D is serialized, so the
			// server's file for the item must contain its name in quotes.
			sub.Save(item, new Object3D { Name = "edited" }).Wait();
			Pump(() => uploaded, "the saved item");
			Assert.Contains("\"edited\"", System.Text.Encoding.UTF8.GetString(Server.Data.Files[Server.Data.Items[item.ID].FileKey]));

			sub.Remove(new[] { item });
			Pump(() => !Server.Data.Collections[folder.ID].ItemKeys.Contains(item.ID), "the removed item");
			library.Remove(new[] { folder });
			// Either outcome passes: the collection is deleted on the server, or it is kept with
			// no parent.
			Pump(() => !Server.Data.Collections.ContainsKey(folder.ID) || Server.Data.Collections[folder.ID].ParentKey == null, "the removed collection");
		}

		[Fact]
		public void AnUploadTheServerRefusesFailsAndChangesNothing()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var library = Open(Root("My Library"));
			string model = Path.Combine(ApplicationDataStorage.ApplicationUserDataPath, "refused.stl");
			File.WriteAllText(model, "solid part\nendsolid part\n");
			bool changed = false;
			library.ItemContentChanged += (s, e) => changed = true;

			// the upload URL answers an error: no content change, nothing cached
			var answer = new FileUploadResponse { Status = "success", UploadUrl = Server.BaseUrl + "upload/file/unknown", TargetFileKey = "refused-" + user.Name, DigitalItemKey = "refused" };
			library.UploadPrintItem(new FileSystemFileItem(model), answer, false).Wait();
			Assert.False(changed);
			Assert.False(File.Exists(CloudLibraryItem.GetLibraryPath(answer.TargetFileKey, "stl")));

			// an error status: the upload fails
			bool failed = false;
			// Uploads one byte straight to an unknown route; the wait succeeds only if
			// RequestFailed is raised.
			var upload = new WebFileUpload(new MemoryStream(new byte[] { 1 }), "a.stl", Server.BaseUrl + "no/such/route", new string[0]);
			upload.RequestFailed += (s, e) => failed = true;
			upload.Request();
			Pump(() => failed, "the failure");
		}

		[Fact]
		public async Task C9_AnAssetIsUploadedOnceByItsHashAndReadBack()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var mesh = new Mesh();
			mesh.CreateFace(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 10, 0));
			var part = new Object3D { Name = "part", Mesh = mesh };

			await part.PersistAssets(null, true, false);
			// The mesh file is named after its hash, and the stored bytes must hash to that name
			// as lowercase hex SHA-1.
			string hash = Path.GetFileNameWithoutExtension(part.MeshPath);
			var stored = Server.Data.Assets[user.Name][hash];
			Assert.Equal(hash, Convert.ToHexString(SHA1.HashData(stored)).ToLower());

			// Overwriting the server copy shows whether PublishAsset uploads again: the bytes stay
			// 1, 2, 3, so an asset whose hash the server already holds is not sent a second time.
			Server.Data.Assets[user.Name][hash] = new byte[] { 1, 2, 3 };
			await AssetObject3D.AssetManager.PublishAsset(part.MeshPath, default, null);
			Assert.Equal(new byte[] { 1, 2, 3 }, Server.Data.Assets[user.Name][hash]);

			// After AcquireAsset the local asset file holds the server's altered bytes, so the
			// file was taken from the server.
			await AssetObject3D.AssetManager.AcquireAsset(part.MeshPath, default, null);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(ApplicationDataStorage.Instance.LibraryAssetsPath, part.MeshPath)));
		}

		[Fact]
		public void C9_ADesignSavedOnOneMachineOpensOnAnotherWithItsMeshesFetched()
		{
			var user = Start();
			SignIn(user.Name, user.Password);
			var library = Open(Root("My Library"));
			var mesh = new Mesh();
			mesh.CreateFace(new Vector3(0, 0, 0), new Vector3(20, 0, 0), new Vector3(0, 20, 5));
			var design = new Object3D { Name = "design" };
			design.Children.Add(new Object3D { Name = "part", Mesh = mesh });
			bool uploaded = false;
			library.ItemContentChanged += (s, e) => uploaded = true;
			library.Add(new[] { new InMemoryLibraryItem(design) });
			Pump(() => uploaded, "the upload");

			// the other machine: the same account with a user data folder of its own
			string machineA = ApplicationDataStorage.ApplicationUserDataPath;
			// A fresh temporary user data folder stands for a second machine signed in to the same
			// account; the finally block restores the first folder so later tests are unaffected.
			ApplicationDataStorage.ApplicationUserDataPath = Directory.CreateTempSubdirectory("machine-b-").FullName;
			try
			{
				Reload(library);
				var item = (CloudLibraryItem)library.Items.Single();
				// GetStream downloads the design file to AssetPath; the stream is disposed at once
				// because only the file on disk is read.
				item.GetStream(null).Result.Stream.Dispose();
				var part = Object3D.Load(item.AssetPath, default).Children.Single();
				Assert.Equal("part", part.Name);
				// The bounding box maximum, (20, 20, 5) for this triangle, must match, which shows
				// that the child mesh was fetched and not left empty.
				Assert.Equal(mesh.GetAxisAlignedBoundingBox(Matrix4X4.Identity).MaxXYZ, part.Mesh.GetAxisAlignedBoundingBox(Matrix4X4.Identity).MaxXYZ);
				Assert.True(File.Exists(Path.Combine(ApplicationDataStorage.Instance.LibraryAssetsPath, part.MeshPath)));
			}
			finally
			{
				ApplicationDataStorage.ApplicationUserDataPath = machineA;
			}
		}
	}
}
