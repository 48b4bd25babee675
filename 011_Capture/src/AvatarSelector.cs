/*
 * Loads avatars from URLs received from ExternalCommunicationHandler and reports each outcome
 * back. An empty URL is reported as a failure at once. Any other URL starts a TobiiAvatarLoader,
 * whose success callback hands the avatar to AvatarAnimator.
 */
using System;

using ReadyPlayerMe.AvatarLoader;
using UnityEngine;

public class AvatarSelector : MonoBehaviour
{
    public GameObject defaultReadyPlayerMeAvatar;

    private string debugTextboxString = "";

    /// <summary>
    /// Subscribes while enabled and unsubscribes in OnDisable.
    /// </summary>
    void OnEnable()
    {
        new TobiiAvatarLoader();
        ExternalCommunicationHandler.Instance.AvatarUrlSet += AvatarUrlSet;
    }

    private void OnDisable()
    {
        ExternalCommunicationHandler.Instance.AvatarUrlSet -= AvatarUrlSet;
    }

    private void AvatarUrlSet(object sender, string avatarUrlToUse)
    {
        if(string.IsNullOrEmpty(avatarUrlToUse))
        {
            Debug.Log("Empty url received.");
            ExternalCommunicationHandler.Instance?.SendLoadAvatarResult(false);
        }else
        {
            Debug.Log("Avatar url received, loading avatar.");
            SelectFromURL(avatarUrlToUse);
        }
    }

    public void SelectFromURL(string url)
    {
        Debug.Log("Loading avatar.");
        TobiiAvatarLoader avatarLoader = new TobiiAvatarLoader();
        // The final flag is true unless the URL contains "checkForUpdate=false".
        avatarLoader.LoadAvatar(url, OnAvatarLoaded, OnAvatarFailed, !url.Contains("checkForUpdate=false"));
    }

    private void OnAvatarFailed()
    {
        ExternalCommunicationHandler.Instance?.SendLoadAvatarResult(false);
    }

    private void OnAvatarLoaded(GameObject avatar, AvatarMetadata metaData)
    {
        Debug.Log("Avatar loaded.");
        Debug.Log(metaData.BodyType == BodyType.FullBody ? "Avatar is full body" : "Avatar is not full body");
        // Success is reported only when the animator found the avatar's bones and attached it.
        if(AvatarAnimator.Instance.DetachCurrentAndAttachNewAvatar(avatar, metaData))
        {
            ExternalCommunicationHandler.Instance?.SendLoadAvatarResult(true);
        }
        else
        {
            ExternalCommunicationHandler.Instance?.SendLoadAvatarResult(false);
        }
    }
}
