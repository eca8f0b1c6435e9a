/*
 * Opens the "about" help document through the shell, picking a language subfolder from the current
 * culture and logging any failure instead of throwing.
 */
using FirstFloor.ModernUI.Windows.Controls;
using LocalizationResources;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

internal static class HelpLauncher
{
  public static void OpenHelp()
  {
    ShowDocument("about", string.Empty);
  }
  private static void ShowDocument(string documentName, string extension)
  {
    string documentPath;
    try
    {
      documentPath = AppResources.LegacyRouterConfiguratorDocumentPath;
      // fr-FR and en-GB, matched after lowercasing, replace the default folder with "fr" or "en";
      // any other culture keeps it.
      if (CultureInfo.CurrentCulture.Name.ToLower() == "fr-fr")
      {
        documentPath = "fr";
      }
      if (CultureInfo.CurrentCulture.Name.ToLower() == "en-gb")
      {
        documentPath = "en";
      }
      // For fr-FR the target is the app document folder, then documents/fr/about; the empty
      // extension adds nothing.
      new Process { StartInfo = { FileName = Path.Combine(AppResources.LegacyRouterConfiguratorAppDocumentFolder, "documents", documentPath, documentName + extension), UseShellExecute = true } }.Start();
    }
    catch (Exception E)
    {
      Log.LogError(AppResources.ErrorWhileShowingDocumentError + E.Message);
    }
  }
}
