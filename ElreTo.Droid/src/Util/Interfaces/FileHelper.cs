/*
 * Implements the shared file interface on Android. It keeps the app database under a fixed name in
 * the personal folder and saves byte arrays there. It copies the database or a log text into a
 * folder on external storage, replaces the database from a given file, and hands a saved APK to
 * the system installer. The status and navigation bar methods here repeat those in Application.
 * Failures become an empty string or null return, mostly after logging; ImportarBanco logs and
 * then rethrows.
 */
using Android.Content;
using Android.Views;
using ElreTo.Utils;
using ElreTo.Utils.Interfaces;
using System;
using System.IO;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ElreTo.Droid.Util.Interfaces.FileHelper))]
namespace ElreTo.Droid.Util.Interfaces
{
	public class FileHelper : IFileHelper
	{
		/// <summary>
		/// Takes the same steps as AtualizarTema below. Both bars get the PrimaryColor resource, or
		/// black if that resource is missing.
		/// </summary>
		public void AlterarStatusBarColor(bool secondaryColor = false)
		{
			if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryColor", out object color))
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
			}
			else
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.Black);
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.Black);
			}
		}

		public void AtualizarTema()
		{
			if (Xamarin.Forms.Application.Current.Resources.TryGetValue("PrimaryColor", out object color))
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.ParseColor(((Xamarin.Forms.Color)color).ToHex()));
			}
			else
			{
				MainActivity.Instance.Window.SetStatusBarColor(Android.Graphics.Color.Black);
				MainActivity.Instance.Window.SetNavigationBarColor(Android.Graphics.Color.Black);
			}
		}

		public string GetLocalFilePath()
		{
			// ImportarBanco and SalvarBanco both read or write this one path, so changing the file
			// name moves the database for both.
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ElreTo.db");
		}
		public string SalvarArquivo(string nome, byte[] arquivo)
		{
			try
			{
				string caminhoArquivo = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), nome);
				// File.Create truncates any existing file of that name. Any exception, including a
				// null array or an invalid name, returns an empty string without logging.
				using (var fs = File.Create(caminhoArquivo))
				{
					fs.Write(arquivo, 0, arquivo.Length);
				}

				return caminhoArquivo;
			}
			catch
			{
				return string.Empty;
			}
		}

		public string SalvarApk(string nome, byte[] arquivo)
		{
			try
			{
				var caminhoArquivo = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), nome);
				File.WriteAllBytes(caminhoArquivo, arquivo);
				var file = new Java.IO.File(caminhoArquivo);
				var context = global::Android.App.Application.Context;

				// The authority must match a FileProvider declared for this package. Otherwise
				// GetUriForFile throws, and the method logs the error and returns an empty string.
				var authority = ((MainActivity)Xamarin.Forms.Forms.Context).PackageName + ".provider";

				var apkUri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, authority, file);

				var intent = new Intent(Intent.ActionView);
				// NewTask is needed because the activity is started from the application context
				// rather than from an activity. The grant flags let the installer read the content
				// URI.
				intent.AddFlags(ActivityFlags.NewTask);
				intent.AddFlags(ActivityFlags.GrantReadUriPermission);
				intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
				intent.AddFlags(ActivityFlags.GrantPersistableUriPermission);
				intent.SetDataAndType(apkUri, "application/vnd.android.package-archive");

				context.StartActivity(intent);
				return caminhoArquivo;
			}
			catch (Exception ex)
			{
				Logger.Erro(ex, this, ex.Message + Environment.NewLine + ex.StackTrace);

				return string.Empty;
			}
		}
		public string GetInternalFilePath()
		{
			try
			{
				// Returns a fixed folder under the external storage root and creates it on first
				// use. An empty string means it could not be reached.
				string caminhoArquivo = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Cymeria");

				if (!Directory.Exists(caminhoArquivo))
					Directory.CreateDirectory(caminhoArquivo);

				return caminhoArquivo;
			}
			catch (Exception ex)
			{
				Logger.Erro(ex, this, ex.Message + Environment.NewLine + ex.StackTrace);

				return string.Empty;
			}
		}

		public void ImportarBanco(string path)
		{
			try
			{
				// Read first, so a missing or unreadable file leaves the local database as it is.
				var bytes = File.ReadAllBytes(path);
				if (File.Exists(GetLocalFilePath()))
				{
					File.Delete(GetLocalFilePath());
				}

				// If the write fails after the delete, no local database is left and the exception
				// still reaches the caller.
				File.WriteAllBytes(GetLocalFilePath(), bytes);
			}
			catch (Exception ex)
			{
				Logger.Erro(ex, this, ex.Message + Environment.NewLine + ex.StackTrace);
				// The caller shows the failure.
				throw;
			}
		}

		public string SalvarBanco()
		{
			try
			{
				var bytes = File.ReadAllBytes(GetLocalFilePath());
				// The copy keeps the database's file name and replaces any earlier copy in that
				// folder. Unlike SalvarArquivo, failure here returns null.
				string caminhoArquivo = Path.Combine(GetInternalFilePath(), "ElreTo.db");

				if (File.Exists(caminhoArquivo))
				{
					File.Delete(caminhoArquivo);
				}

				File.WriteAllBytes(caminhoArquivo, bytes);

				return caminhoArquivo;
			}
			catch (Exception ex)
			{
				Logger.Erro(ex, this, ex.Message + Environment.NewLine + ex.StackTrace);

				return null;
			}
		}

		public string ShareLog(string log)
		{
			try
			{
				// Each call overwrites the single log file in the external folder, and on failure
				// it returns null.
				string caminhoArquivo = Path.Combine(GetInternalFilePath(), "ElreToLog.txt");

				if (File.Exists(caminhoArquivo))
				{
					File.Delete(caminhoArquivo);
				}

				File.WriteAllText(caminhoArquivo, log);

				return caminhoArquivo;
			}
			catch (Exception ex)
			{
				Logger.Erro(ex, this, ex.Message + Environment.NewLine + ex.StackTrace);

				return null;
			}
		}
	}
}
