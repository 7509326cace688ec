/*
 * Saves a screenshot, taken from the context menu, into a product-named folder under the user's
 * Pictures directory.
 */
using System;
using System.IO;
using UnityEngine;

public class MilkScreenshot : MonoBehaviour {
  public MilkScreenshot() { }

  [ContextMenu("Capture!")]
  public void Capture() {
    var picfolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) + "/" + Application.productName + "/";

    var filename = Application.productName + "-" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + @".png";
    // Characters invalid in file names, such as date or time separators, become '-'.
    foreach (char c in Path.GetInvalidFileNameChars()) {
      filename = filename.Replace(c, '-');
    }

    Directory.CreateDirectory(picfolder);
    ScreenCapture.CaptureScreenshot(picfolder + filename, 1);
  }
}
