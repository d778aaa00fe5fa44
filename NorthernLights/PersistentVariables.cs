/*
 * Keeps named values between runs as one serialized text file per name under a Variables folder in
 * the application's isolated storage. Set writes a value, Get reads it back as T, and Delete and
 * Exists work on the same path. Every method catches all exceptions, so a failure looks the same
 * as a missing value: default(T) from Get, false from Exists, no effect from Set or Delete.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace NorthernLights
{
	public class PersistentVariables
	{
		public static void Set<T>(string name, T value)
		{
			// A null or empty name would give a path naming the folder itself, so nothing is
			// stored.
			if(string.IsNullOrEmpty(name)) return;
			try
			{
				using(var store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if ( ! store.DirectoryExists("Variables"))
						store.CreateDirectory("Variables");
					var path = @"\Variables\" + name;
					// Removing the old file lets CreateNew succeed; otherwise OpenFile would throw
					// and the outer catch would silently drop the new value.
					if(store.FileExists(path))
						store.DeleteFile(path);
					using(var writer = new StreamWriter(store.OpenFile(path, FileMode.CreateNew)))
					{
						writer.WriteLine(Serializer.WriteFromObject(value));
					}
				}
			}
			catch
			{
			}
		}

		public static T Get<T>(string name)
		{
			if(string.IsNullOrEmpty(name)) return default(T);
			try
			{
				using(var store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					var path = @"\Variables\" + name;
					if(store.DirectoryExists("Variables") && store.FileExists(path))
					{
						using(var reader = new StreamReader(store.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.None)))
						{
							var data = reader.ReadToEnd();
							if(!string.IsNullOrEmpty(data))
							{
								try
								{
									// Stored text that cannot be read as T falls through to
									// default(T), the same result as a missing file.
									return Serializer.ReadToObject<T>(data);
								}
								catch (Exception)
								{
								}
							}
						}
					}
				}
			}
			catch
			{
			}
			return default(T);
		}

		public static void Delete(string name)
		{
			if(string.IsNullOrEmpty(name)) return;

			try
			{
				using(var store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					var path = @"\Variables\" + name;
					if(store.DirectoryExists("Variables") && store.FileExists(path))
						store.DeleteFile(path);
				}
			}
			catch
			{
			}
		}


		public static bool Exists(string name)
		{
			if(string.IsNullOrEmpty(name)) return false;

			try
			{
				using(var store = IsolatedStorageFile.GetUserStoreForApplication())
				{
					var path = @"\Variables\" + name;
					// True only means the file is present; Get can still return default(T) if its
					// content cannot be read as the requested type.
					if(store.DirectoryExists("Variables") && store.FileExists(path))
						return true;
				}
			}
			catch
			{
			}
			return false;
		}
	}
}
