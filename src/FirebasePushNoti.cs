/*
 * Registers for Firebase Cloud Messaging once Firebase's dependency check finishes, and saves each
 * registration token it receives through UserDataManager, which stores it in ObscuredPrefs.
 */
using UnityEngine;
using Firebase;
using Firebase.Messaging;
using Snow.Utils;
using Snow.User;

public class FirebasePushNoti : MonoBehaviour 
{
    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
   
    private void Start () 
    {
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWith(task => {
            dependencyStatus = task.Result;
            // Handlers are attached only when the status is Available. Any other status is just
            // logged, so no token is stored during that run.
            if (dependencyStatus == DependencyStatus.Available) {
                FirebaseMessaging.TokenReceived += OnTokenReceived;
                FirebaseMessaging.MessageReceived += OnMessageReceived;
            } else {
                Debug.LogError(
                  "Could not resolve all Firebase dependencies: " + dependencyStatus);
            }
        });
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token) {
        UserDataManager.Instance.UpdatePushToken(token.Token);
    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e) {

    }

	void Update ()
	{
	}
}
