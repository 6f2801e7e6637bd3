/*
 * Shows and edits one creature's name and portrait in a popup. Start fills the name field, sizes
 * the portrait frame and overlays from the canvas scale factor and RowController.modHeight, and
 * shows any stored image. A new image comes in through the native picker (OnImageLoad, then
 * LoadFromTexture) or through the in-popup file browser (LoadImageRoutine). Each path saves a JPEG
 * through BattleHelperManager, points the entity at it and shows it again. The picker handlers are
 * hooked up in Awake and unhooked in OnDestroy, and ConfirmEditName writes the name back and
 * closes the popup.
 */
using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using ImageAndVideoPicker;


public class MPEditName : ModularPopup {
  /// <summary>
  /// Start does its setup only when this is set, while DeleteImage, both image loaders and
  /// ConfirmEditName all write to it.
  /// </summary>
  public Entity entity;

  public void Awake () {
    PickerEventListener.onImageSelect += OnImageSelect;
    PickerEventListener.onImageLoad += OnImageLoad;
  }
  public void Start () {
    if(entity != null) {  
      transform.Find("LoadImageDesktop").gameObject.SetActive(false);
      transform.Find("LoadImagePhone").gameObject.SetActive(true);

      transform.Find("Name").GetComponent<InputField>().text = entity.Name;

      // ppu is the canvas scale factor, and each size below reduces to 4 * modHeight / ppu per
      // side; for example, ppu 2 and modHeight 50 give a 100 by 100 square.
      float ppu = FindObjectOfType<Canvas>().scaleFactor;

      transform.Find("ImageMaskOutline").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
      transform.Find("ImageMask").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
      transform.Find("ImageOverlayPC").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
      transform.Find("ImageOverlayNPC").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);

      // The red NPC overlay is the default, and only an entity whose type is exactly PC switches
      // to the blue PC overlay.
      transform.Find("ImageOverlayPC").gameObject.SetActive(false);
      transform.Find("ImageOverlayNPC").gameObject.SetActive(true);
      transform.Find("ImageOverlayNPC").GetComponent<RawImage>().color = RowController.red;
      if(entity.type == "PC") {
        transform.Find("ImageOverlayPC").GetComponent<RawImage>().color = RowController.blue;
        transform.Find("ImageOverlayPC").gameObject.SetActive(true);
        transform.Find("ImageOverlayNPC").gameObject.SetActive(false);
      }

      if(BattleHelperManager.instance.GetImageFromID(entity.ImageID) != null) {
        // The stored width and height only seed the texture, because LoadImage resizes it to match
        // the decoded bytes.
        Texture2D tex = new Texture2D(entity.ImageWidth, entity.ImageHeight);
        try {
          tex.LoadImage(BattleHelperManager.instance.GetImageFromID(entity.ImageID));
          
          float ratio = (float)tex.width/tex.height;
          // The old portrait texture is destroyed before being replaced so it does not stay in
          // memory; a prefab's shared texture is an asset, which DestroyImmediate leaves alone.
          DestroyImmediate(transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture);
          transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = tex;

          // Width is scaled by the image's aspect ratio while height stays 4 * modHeight / ppu, so
          // a 300 by 200 image at ppu 2 and modHeight 50 shows at 150 by 100.
          transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f * ratio/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
        }
        catch {
          Debug.Log("no Image");
        }
      }
      else {
        // With no stored image, the current texture is kept and shown at the square size.
        transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f * 1f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
      }
    }
  }
  public void SetTitle(string text) {
    transform.Find("Title").GetComponent<Text>().text = text;
  }

  /// <summary>
  /// Clears the entity's image fields and shows the default portrait texture from the tablet or
  /// desktop prefab, chosen by tabletMode. It then restores the square size and asks the manager to
  /// reorder the encounter and consolidate its images.
  /// </summary>
  public void DeleteImage() {
    float ppu = FindObjectOfType<Canvas>().scaleFactor;

    entity.ImageID = null;
    entity.Image = null;
    entity.ImageWidth = 0;
    entity.ImageHeight = 0;
    if(BattleHelperManager.instance.tabletMode) {
      transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = BattleHelperManager.instance.REPLACEMENT_CREATURE_IMAGE_TABLET_PREFAB.transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture;
    }
    else {
      transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = BattleHelperManager.instance.CREATURE_IMAGE_PREFAB.transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture;
    }
    transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f * 1f/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
    BattleHelperManager.instance.ReOrderEncounter(false, false);
    BattleHelperManager.instance.ConsolodateImages();
  }

  void OnDestroy () {
    PickerEventListener.onImageSelect -= OnImageSelect;
    PickerEventListener.onImageLoad -= OnImageLoad;
  }
  
  void OnImageSelect (string imgPath, ImageAndVideoPicker.ImageOrientation imgOrientation) {
    
  }
  
  /// <summary>
  /// Copies the picker's texture into a new Texture2D by drawing it into a temporary render texture
  /// and reading the pixels back. This gives a CPU-readable copy that EncodeToJPG in
  /// LoadFromTexture can encode.
  /// </summary>
  void OnImageLoad (string imgPath, Texture2D texture, ImageAndVideoPicker.ImageOrientation imgOrientation) {
    RenderTexture tempRenderTexture = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
    Graphics.Blit(texture, tempRenderTexture);

    // ReadPixels reads from the active render texture, so the previous one is saved here and
    // restored right after reading.
    RenderTexture previous = RenderTexture.active;
    RenderTexture.active = tempRenderTexture;

    Texture2D newtex = new Texture2D(texture.width, texture.height);
    newtex.ReadPixels(new Rect(0, 0, tempRenderTexture.width, tempRenderTexture.height), 0, 0);
    newtex.Apply();

    RenderTexture.active = previous;
    RenderTexture.ReleaseTemporary(tempRenderTexture);

    LoadFromTexture(newtex);
  }

  public void LoadImageNative() {
    // OnImageLoad, hooked up in Awake, is the handler that receives the loaded image.
    AndroidPicker.BrowseImage(true, 1, 1);
  }
  /// <summary>
  /// Stores tex as a JPEG at quality 40 under a fresh Guid and points the entity at it. It then
  /// reloads tex from the stored bytes, so the portrait shows exactly what was saved, compression
  /// included.
  /// </summary>
  public void LoadFromTexture(Texture2D tex) {
    ImageEntry entImg = new ImageEntry();
    entImg.id = Guid.NewGuid();
    entImg.Image = tex.EncodeToJPG(40);
    BattleHelperManager.instance.AddImage(entImg);
    entity.ImageID = entImg.id;
    entity.Image = entImg.Image;
    entity.ImageWidth = tex.width;
    entity.ImageHeight = tex.height;
    tex.LoadImage(BattleHelperManager.instance.GetImageFromID(entity.ImageID));

    DestroyImmediate(transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture);
    transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = tex;
    
    float ratio = (float)tex.width/tex.height;
    float ppu = FindObjectOfType<Canvas>().scaleFactor;
    
    transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f * ratio/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
    BattleHelperManager.instance.ReOrderEncounter(true, false);
  }
  public void LoadImage() {
    StartCoroutine(LoadImageRoutine());
  }
  IEnumerator LoadImageRoutine() {
    uFileBrowser.FileBrowser fb = GetComponentInChildren<uFileBrowser.FileBrowser>();
    string file = "file://" + fb.AddressPath + fb.FileName;
    WWW www = new WWW(file);
    yield return www;
    // A file that could not be read leaves the portrait as it was.
    if(!string.IsNullOrEmpty(www.error)) {
      www.Dispose();
      yield break;
    }
    // The 2 by 2 size is a placeholder, since LoadImageIntoTexture resizes the texture to the
    // loaded image.
    Texture2D tex = new Texture2D(2,2);
    www.LoadImageIntoTexture(tex);
    www.Dispose();
    ImageEntry entImg = new ImageEntry();
    entImg.id = Guid.NewGuid();
    entImg.Image = tex.EncodeToJPG(40);
    BattleHelperManager.instance.AddImage(entImg);
    entity.ImageID = entImg.id;
    entity.ImageWidth = tex.width;
    entity.ImageHeight = tex.height;
    tex.LoadImage(BattleHelperManager.instance.GetImageFromID(entity.ImageID));

    DestroyImmediate(transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture);
    transform.Find("ImageMask").Find("RawImage").GetComponent<RawImage>().texture = tex;
    
    float ratio = (float)tex.width/tex.height;
    float ppu = FindObjectOfType<Canvas>().scaleFactor;
    
    transform.Find("ImageMask").Find("RawImage").GetComponent<RectTransform>().sizeDelta = new Vector2(ppu * 4f * ratio/ppu * RowController.modHeight/ppu, ppu * 4f/ppu * RowController.modHeight/ppu);
    BattleHelperManager.instance.ReOrderEncounter(true, false);
  }

  public void ConfirmEditName() {
    // A changed name gives the entity a new generated id, and an unchanged name keeps the old one.
    if(entity.Name != transform.Find("Name").GetComponent<InputField>().text) {
      entity.id = Entity.GetNextGeneratedID();
    }
    entity.Name = transform.Find("Name").GetComponent<InputField>().text;
    // Portraits are found by the entity's id, so they are refreshed for a new one.
    BattleHelperManager.instance.ReOrderEncounter(true, false);
    ClosePopup();
  }
}
