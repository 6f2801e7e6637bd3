/*
 * Exercises creature portraits and ads against a full scene through the shared Game helper.
 * Pictures are written as PNG files to the temp folder and fed in through the file browser or the
 * native picker. Each is then checked in three places: the JPEG bytes in the "images" PlayerPrefs
 * entry, the size stored on the entity, and the portrait object drawn in the rows' overlay. The
 * helpers find these by the row's entity id or ImageID, so they only work once the row exists. One
 * test drives ad timing with Engine.Wait and counts the printed marker; another seeds PlayerPrefs
 * with inline images and checks that load moves them out.
 */
using System;
using System.IO;
using System.Linq;
using ImageAndVideoPicker;
using Newtonsoft.Json;
using StbImageWriteSharp;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class PortraitTests
{
    /// <summary>A PNG file of that size in the temp folder.</summary>
    static string Picture(int width, int height)
    {
        // A GUID in the name keeps pictures from different calls from sharing a path.
        string path = Path.Combine(Path.GetTempPath(), "picture-" + Guid.NewGuid() + ".png");
        using (FileStream file = File.Create(path))
        {
            // The pixel buffer holds width × height × 4 bytes, one per RGBA channel; the tests
            // check only the dimensions and format that come out, never the pixel values.
            new ImageWriter().WritePng(new byte[width * height * 4], width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, file);
        }
        return path;
    }

    static MPEditName EditName(Game game, string name)
    {
        game.Row(name).OpenEditName();
        return Game.Opened<MPEditName>();
    }

    static GameObject Portrait(Game game, string name)
    {
        // Portraits are named after the owning entity's id; SingleOrDefault gives null when the
        // row has none, which the deletion test relies on, and throws if two match.
        return game.InOverlay("creatureImage " + game.Row(name).entity.id).SingleOrDefault();
    }

    static RawImage Drawn(Component portrait)
    {
        return portrait.transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>();
    }

    static byte[] Stored(Game game, string name)
    {
        // Finds the entry whose id equals the row's ImageID in the JSON array under "images";
        // Single fails if that entry is missing or duplicated.
        return JsonConvert.DeserializeObject<ImageEntry[]>(PlayerPrefs.GetString("images")).Single(i => i.id == game.Row(name).entity.ImageID).Image;
    }

    [Fact]
    public void PortraitFromAFileIsStoredAsJPEGAndDrawnAboveTheRow()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            MPEditName popup = EditName(game, "Ann");
            string file = Picture(200, 100);
            uFileBrowser.FileBrowser browser = popup.GetComponentInChildren<uFileBrowser.FileBrowser>();
            // Points the popup's file browser at the temp folder and file, so that LoadImage reads
            // this PNG.
            browser.AddressPath = Path.GetDirectoryName(file) + "/";
            browser.FileName = Path.GetFileName(file);
            // The frame after loading lets the popup finish; the new name is typed only
            // afterwards, and ConfirmEditName applies both the picture and the name.
            popup.LoadImage();
            Engine.Frame();
            Game.Type(popup, "Name", "Ann Lee");
            popup.ConfirmEditName();
            Engine.Frame();

            // 0xFF 0xD8 is the JPEG start-of-image marker, so the PNG must have been re-encoded
            // before storing.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, Stored(game, "Ann Lee").Take(2));
            Assert.Equal(200, game.Row("Ann Lee").entity.ImageWidth);
            GameObject portrait = Portrait(game, "Ann Lee");
            Assert.Equal(200, Drawn(portrait.transform).texture.width);
            Vector2 size = Drawn(portrait.transform).GetComponent<RectTransform>().sizeDelta;
            // 200 × 100 gives a width-to-height ratio of 2, compared to three decimals.
            Assert.Equal(2f, size.x / size.y, 3);
            // The portrait must sit 300 units above its row.
            Assert.Equal(300f, portrait.transform.position.y - game.Row("Ann Lee").transform.position.y, 3);

            // Reloading rebuilds the scene from PlayerPrefs, so a texture height of 100 shows that
            // the stored JPEG is decoded back.
            game.Load("MainScene");
            Assert.Equal(100, Drawn(Portrait(game, "Ann Lee").transform).texture.height);
            File.Delete(file);
        }
    }

    [Fact]
    public void PortraitFromThePickerGoesThroughTheTextureAndNothingPickedChangesNothing()
    {
        using (Game game = new Game())
        {
            game.Add("NPC", "Orc");
            game.Add("PC", "Ann");
            // With nothing picked, LoadImageNative must leave the creature without an ImageID.
            AndroidPicker.pickedImage = null;
            EditName(game, "Orc").LoadImageNative();
            Assert.Null(game.Row("Orc").entity.ImageID);

            // A 60 × 120 picture; after the confirm it is stored, and its drawn ratio must be 60 /
            // 120 = 0.5.
            AndroidPicker.pickedImage = Picture(60, 120);
            MPEditName popup = EditName(game, "Orc");
            popup.LoadImageNative();
            popup.ConfirmEditName();
            Engine.Frame();

            Assert.Equal(new byte[] { 0xFF, 0xD8 }, Stored(game, "Orc").Take(2));
            Assert.Equal(120, game.Row("Orc").entity.ImageHeight);
            Vector2 size = Drawn(Portrait(game, "Orc").transform).GetComponent<RectTransform>().sizeDelta;
            Assert.Equal(0.5f, size.x / size.y, 3);
            File.Delete(AndroidPicker.pickedImage);
            // The picker's path is static and outlives the test, so it is cleared before the Game
            // is disposed.
            AndroidPicker.pickedImage = null;
        }
    }

    [Fact]
    public void DeletingThePortraitBringsBackTheDefaultAndPrunesTheImage()
    {
        using (Game game = new Game())
        {
            game.Add("PC", "Ann");
            AndroidPicker.pickedImage = Picture(40, 40);
            MPEditName popup = EditName(game, "Ann");
            popup.LoadImageNative();
            // The portrait shows before any confirm, so loading a picture applies at once.
            Assert.NotNull(Portrait(game, "Ann"));

            popup.DeleteImage();
            Engine.Frame();

            Assert.Null(game.Row("Ann").entity.ImageID);
            Assert.Null(Portrait(game, "Ann"));
            // With its only reference gone, the images store is pruned to an empty JSON array.
            Assert.Equal("[]", PlayerPrefs.GetString("images"));
            // The popup's preview must fall back to the same texture the portrait prefab carries,
            // and reopening the popup must still show one.
            Assert.True(Drawn(popup).texture != null && Drawn(popup).texture == Drawn(game.Manager.CREATURE_IMAGE_PREFAB.transform).texture);
            Assert.True(Drawn(EditName(game, "Ann")).texture != null);
            File.Delete(AndroidPicker.pickedImage);
            AndroidPicker.pickedImage = null;
        }
    }

    [Fact]
    public void AdsShowEachHalfHourOnceReadyNeverOverAnotherAndOnlyInTheFreeVersion()
    {
        using (Game game = new Game())
        {
            // An hour in MainScene loaded directly must print no ad; the test expects none until
            // an encounter is started from PreMainScene.
            Engine.Wait(3600);
            Assert.DoesNotContain("an ad is shown", game.output.ToString());

            game.Load("PreMainScene");
            UnityEngine.Object.FindObjectOfType<PreMainScene>().newEncounter();
            Engine.Frame();
            // 1799 seconds print nothing, and one more second reaches the half-hour mark.
            Engine.Wait(1799);
            Assert.DoesNotContain("an ad is shown", game.output.ToString());
            Engine.Wait(1);
            Engine.Wait(1790);
            // The test's own Show call comes 10 seconds before the next mark. The counts expect 2
            // at the mark and 3 only 20 seconds later, so the due ad must not play over another.
            Advertisement.Show();
            Engine.Wait(10);
            Assert.Equal(2, game.output.ToString().Split("an ad is shown").Length - 1);
            Engine.Wait(20);
            Assert.Equal(3, game.output.ToString().Split("an ad is shown").Length - 1);

            // FreeVersion is static, so it is set back to true before the Game is disposed,
            // letting later tests see the free build again.
            BattleHelperAdManager.FreeVersion = false;
            Engine.Wait(3600);
            BattleHelperAdManager.FreeVersion = true;
            Assert.Equal(3, game.output.ToString().Split("an ad is shown").Length - 1);
        }
    }

    static string Inline(string name, string type, byte[] image)
    {
        // Serialises an entity with its picture inline in Image, which is the shape that load must
        // migrate.
        return JsonConvert.SerializeObject(new Entity(type) { Name = name, Image = image });
    }

    [Fact]
    public void InlineImagesMoveIntoImagesAndEveryReferencedImageIsKept()
    {
        using (Game game = new Game())
        {
            byte[] picture = File.ReadAllBytes(Picture(8, 4));
            ImageEntry kept = new ImageEntry { id = Guid.NewGuid(), Image = picture };
            ImageEntry unused = new ImageEntry { id = Guid.NewGuid(), Image = picture };
            // Two stored images, of which only kept is referenced by an entity.
            PlayerPrefs.SetString("images", JsonConvert.SerializeObject(new[] { kept, unused }));
            Entity linked = new Entity("PC") { Name = "Ann", ImageID = kept.id };
            // The current encounter, saved PCs, saved NPCs and a saved list each hold entities:
            // one linked through ImageID and four carrying an inline picture.
            PlayerPrefs.SetString("currentEncounter", "[" + JsonConvert.SerializeObject(linked) + "," + Inline("Orc", "NPC", picture) + "]");
            PlayerPrefs.SetString("pcs", "[" + Inline("Bob", "PC", picture) + "]");
            PlayerPrefs.SetString("npcs", "[" + Inline("Rat", "NPC", picture) + "]");
            PlayerPrefs.SetString("lists", "[{\"id\":\"" + Guid.NewGuid() + "\",\"list\":[" + Inline("Wolf", "NPC", picture) + "]}]");

            game.Load("MainScene");

            // Five ids must remain: kept, plus one new entry for each of the four inline pictures,
            // while unused is dropped.
            Guid?[] stored = JsonConvert.DeserializeObject<ImageEntry[]>(PlayerPrefs.GetString("images")).Select(i => i.id).ToArray();
            Entity[] all = game.Manager.currentEncounter.Select(r => r.entity)
                .Concat(game.Manager.GetLocalPCs()).Concat(game.Manager.GetLocalNPCs()).Concat(game.Manager.GetLocalLists().SelectMany(l => l.list)).ToArray();
            Assert.Equal(5, all.Length);
            Assert.All(all, e => Assert.Contains(e.ImageID, stored));
            Assert.All(all, e => Assert.Null(e.Image));
            Assert.DoesNotContain(unused.id, stored);
            Assert.Equal(5, stored.Length);
            // Only the two encounter rows draw portraits into the overlay; stored creatures do
            // not.
            Assert.Equal(2, game.InOverlay("creatureImage").Count);
        }
    }
}
