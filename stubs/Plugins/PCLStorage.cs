// Stand-in for PCLStorage (not served on NuGet): LocalStorage is the app-data folder that the
// OAK_APP_DATA setting names; only the members that LogoController and PageLayout call.
using System.IO;
using System.Threading.Tasks;

namespace PCLStorage
{
	public enum CreationCollisionOption
	{
		ReplaceExisting
	}

	public enum ExistenceCheckResult
	{
		NotFound,
		FileExists
	}

	public interface IFile
	{
		string Path { get; }
		Task<Stream> OpenAsync(FileAccess fileAccess);
		Task DeleteAsync();
	}

	public interface IFolder
	{
		Task<IFile> GetFileAsync(string name);
		Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
		Task<ExistenceCheckResult> CheckExistsAsync(string name);
	}

	public interface IFileSystem
	{
		IFolder LocalStorage { get; }
	}

	public static class FileSystem
	{
		public static IFileSystem Current { get; } = new LocalFileSystem();
	}

	internal class LocalFileSystem : IFileSystem
	{
		public IFolder LocalStorage
		{
			get { return new LocalFolder(); }
		}
	}

	internal class LocalFolder : IFolder
	{
		public Task<IFile> GetFileAsync(string name)
		{
			string path = System.IO.Path.Combine(Plugins.AppData.Folder, name);
			if (!File.Exists(path))
			{
				throw new FileNotFoundException(name);
			}
			return Task.FromResult<IFile>(new LocalFile(path));
		}

		public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
		{
			string path = System.IO.Path.Combine(Plugins.AppData.Folder, desiredName);
			// The option is ignored: every call creates the file or empties an existing one, which
			// matches ReplaceExisting, the only option this stub defines.
			File.WriteAllBytes(path, new byte[0]);
			return Task.FromResult<IFile>(new LocalFile(path));
		}

		public Task<ExistenceCheckResult> CheckExistsAsync(string name)
		{
			bool exists = File.Exists(System.IO.Path.Combine(Plugins.AppData.Folder, name));
			return Task.FromResult(exists ? ExistenceCheckResult.FileExists : ExistenceCheckResult.NotFound);
		}
	}

	internal class LocalFile : IFile
	{
		public LocalFile(string path)
		{
			Path = path;
		}

		public string Path { get; private set; }

		public Task<Stream> OpenAsync(FileAccess fileAccess)
		{
			return Task.FromResult<Stream>(File.Open(Path, FileMode.OpenOrCreate, fileAccess == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite));
		}

		public Task DeleteAsync()
		{
			File.Delete(Path);
			return Task.FromResult(0);
		}
	}

	public enum FileAccess
	{
		Read,
		ReadAndWrite
	}
}
