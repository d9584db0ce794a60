/*
 * Shows a social profile picture for a stored id and falls back to a default sprite. While enabled
 * it listens for picture-load and login-session events. UpdatePhoto uses a cached picture or asks
 * the storage to load one, and OnFriendPictureLoaded applies the result when a load for the same
 * id completes. Disabling the component or logging out resets the image to the default.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FbUserPicture : MonoBehaviour
{
  [SerializeField]
  private Image photo;
  [SerializeField]
  private Sprite defaultPhotoSprite;
  private string fbId;
  private bool isEnabled;

  private void Awake()
  {
    this.photo.sprite = this.defaultPhotoSprite;
  }

  /// <summary>
  /// Calling this before the component is enabled only stores the id; OnEnable applies it later
  /// through UpdatePhoto.
  /// </summary>
  public void Init(string fbId)
  {
    this.fbId = fbId;
    this.UpdatePhoto();
  }

  private void OnEnable()
  {
    this.isEnabled = true;
    FacebookManager.FbPicturesStorage.PictureLoaded += new FbPicturesStorage.PictureLoadedDelegate(this.OnFriendPictureLoaded);
    FacebookManager.FbLogin.SessionStateChanged += new Action<FbLogin.LoginState>(this.OnSessionStateChanged);
    this.UpdatePhoto();
  }

  private void OnDisable()
  {
    FacebookManager.FbPicturesStorage.PictureLoaded -= new FbPicturesStorage.PictureLoadedDelegate(this.OnFriendPictureLoaded);
    FacebookManager.FbLogin.SessionStateChanged -= new Action<FbLogin.LoginState>(this.OnSessionStateChanged);
    this.photo.sprite = this.defaultPhotoSprite;
    this.isEnabled = false;
  }

  private void OnFriendPictureLoaded(string fbId)
  {
    // The parameter shadows the field; loads for any other id are ignored.
    if (!fbId.Equals(this.fbId))
      return;
    Sprite picture = FacebookManager.FbPicturesStorage.GetPicture(fbId);
    if (!((UnityEngine.Object) picture != (UnityEngine.Object) null))
      return;
    this.photo.sprite = picture;
  }

  private void UpdatePhoto()
  {
    if (!this.isEnabled)
      return;
    if (string.IsNullOrEmpty(this.fbId))
    {
      this.photo.sprite = this.defaultPhotoSprite;
    }
    else
    {
      Sprite picture = FacebookManager.FbPicturesStorage.GetPicture(this.fbId);
      this.photo.sprite = picture ?? this.defaultPhotoSprite;
      // A load is requested only when the storage has no picture yet; the default stays visible
      // until PictureLoaded reports it.
      if (!this.isEnabled || !((UnityEngine.Object) picture == (UnityEngine.Object) null))
        return;
      FacebookManager.FbPicturesStorage.LoadPicture(this.fbId);
    }
  }

  private void OnSessionStateChanged(FbLogin.LoginState state)
  {
    if (state != FbLogin.LoginState.LoggedOut)
      return;
    this.photo.sprite = this.defaultPhotoSprite;
  }
}
