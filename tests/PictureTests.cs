/*
 * Tests the head picture: a generated PNG is shown, then uploaded through UpImage and stored on
 * the back-end, and a later login downloads it and shows it again. Picture makes noise images so
 * that large ones stay large as PNG. Uploaded returns the most recently written file in the
 * back-end's pic folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Image = UnityEngine.UI.Image;
using Xunit;

[Collection("launcher")]
public class PictureTests
{
    readonly StandIns standIns;
    public PictureTests(StandIns standIns) { this.standIns = standIns; }

    static string Picture(string name, int size)
    {
        // Seeding with the size makes each picture repeatable. Random pixels compress poorly, so
        // the 300×300 image lands above the 50 KB line while the 20×20 one stays below it.
        Random random = new Random(size);
        string path = Path.Combine(Path.GetTempPath(), name);
        using (Bitmap bmp = new Bitmap(size, size))
        {
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    bmp.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
            bmp.Save(path, ImageFormat.Png);
        }
        return path;
    }

    string Uploaded()
    {
        return new DirectoryInfo(standIns.ServerFile("files/resloadFile/pic")).GetFiles().OrderBy(f => f.LastWriteTimeUtc).Last().FullName;
    }

    [Fact]
    public void APictureIsShownUploadedSmallerThan50KBAndShownAgainAtTheNextLogin()
    {
        standIns.Account("13844440001", string.Empty);
        Player.LogIn("13844440001");
        UpImage head = Player.Find("head").GetComponent<UpImage>();
        foreach (string chosen in new[] { Picture("big.png", 300), Picture("small.png", 20) })
        {
            Directory.CreateDirectory(Player.File("Head"));
            string copy = Player.File("Head/" + Path.GetFileName(chosen));
            File.Copy(chosen, copy, true);
            head.AddLocalImage(copy);
            // Waits until the shown sprite has the source image's width, which shows the local
            // file was loaded before the upload.
            Assert.True(Player.Until(() => head.headimage.sprite != null && head.headimage.sprite.texture.width == new Bitmap(chosen).Width));
            head.CompressPicture(copy, head.ReturnAct);
            Assert.True(Player.Until(() => Player.Text("notices_text") == "上传成功！"));
            Player.Do("click notices_close");
            byte[] stored = File.ReadAllBytes(Uploaded());
            // A file of 50 KB or more must be stored as JPEG, starting FF D8, and be under 50 KB;
            // a smaller file is stored byte for byte.
            if (new FileInfo(chosen).Length >= 50 * 1024)
            {
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, stored.Take(2));
                Assert.True(stored.Length < 50 * 1024);
            }
            else Assert.Equal(File.ReadAllBytes(chosen), stored);
        }

        // A fresh data folder has no Head copy, so the picture is downloaded. A width of 20 shows
        // that the last upload, the small picture, is the one in use.
        Player.LogIn("13844440001");
        string local = Player.File("Head/" + Path.GetFileName(Uploaded()));
        Assert.True(Player.Until(() => File.Exists(local)));
        Image shown = Player.Find("head").GetComponent<Image>();
        Assert.True(Player.Until(() => shown.sprite != null && shown.sprite.texture.width == 20));
        // Logging in again on the same folder shows the picture from the local copy.
        Player.LogIn("13844440001", Player.Data);
        shown = Player.Find("head").GetComponent<Image>();
        Assert.True(Player.Until(() => shown.sprite != null && shown.sprite.texture.width == 20));
    }
}
