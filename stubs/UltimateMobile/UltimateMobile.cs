// Stand-in for the mobile plug-in (Stan's Assets "Ultimate Mobile" and "Mobile Native Pop Up").
// There is no game service, share sheet or store here: sign-in never succeeds, achievements and
// scores go nowhere, and sharing and rating print what they were asked to do.
using System;
using UnityEngine;

namespace SA.Common.Pattern
{
    // The one instance of T: the one placed in a scene, else one made on first use.
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static bool HasInstance
        {
            get { return s_instance != null; }
        }

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return s_instance;
            }
        }

        protected virtual void Awake()
        {
            s_instance = this as T;
            DontDestroyOnLoad(gameObject);
        }
    }
}

public enum UM_ConnectionState { UNDEFINED, CONNECTING, CONNECTED, DISCONNECTED }

public class UM_Error
{
    public int Code { get; private set; }
    public string Description { get; private set; }

    public UM_Error(int code, string description)
    {
        Code = code;
        Description = description;
    }
}

public class UM_LeaderboardResult
{
    public bool IsSucceeded { get; private set; }
    public UM_Error Error { get; private set; }

    public UM_LeaderboardResult(UM_Error error)
    {
        IsSucceeded = error == null;
        Error = error;
    }
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    public static Action OnPlayerConnected = delegate { };
    public static Action OnPlayerDisconnected = delegate { };
    public static Action<UM_LeaderboardResult> ActionScoreSubmitted = delegate { };

    private UM_ConnectionState m_state = UM_ConnectionState.UNDEFINED;

    public UM_ConnectionState ConnectionSate
    {
        get { return m_state; }
    }

    // No game service here: the attempt ends with the player disconnected.
    public void Connect()
    {
        Console.WriteLine("[GameServices] connect: no service, player disconnected");
        m_state = UM_ConnectionState.DISCONNECTED;
        OnPlayerDisconnected();
    }

    public void UnlockAchievement(string id)
    {
        Console.WriteLine("[GameServices] achievement not sent (disconnected): " + id);
    }

    public void SubmitScore(string leaderboardId, long score, int scope)
    {
        Console.WriteLine("[GameServices] score not sent (disconnected): " + leaderboardId + " " + score);
        ActionScoreSubmitted(new UM_LeaderboardResult(new UM_Error(0, "Player not connected")));
    }

    public void ShowLeaderBoardsUI()
    {
        Console.WriteLine("[GameServices] leaderboards: player not connected");
    }

    public void ShowAchievementsUI()
    {
        Console.WriteLine("[GameServices] achievements: player not connected");
    }
}

public static class UM_ShareUtility
{
    public static void ShareMedia(string caption, string message, Texture2D media)
    {
        Console.WriteLine("[Share] " + caption + ": " + message + " (" + (media != null ? media.width + "x" + media.height : "no") + " image)");
    }
}

// The native "rate us" dialog: printed, and shown until one of its buttons is answered.
public class MNRateUsPopup
{
    public static MNRateUsPopup shown;

    private readonly string m_title;
    private readonly string m_message;
    private readonly string[] m_buttons;
    private string m_url = string.Empty;
    private Action m_rate = delegate { };
    private Action m_remind = delegate { };
    private Action m_decline = delegate { };
    private Action m_dismiss = delegate { };

    public MNRateUsPopup(string title, string message, string rateText, string declineText, string remindText)
    {
        m_title = title;
        m_message = message;
        m_buttons = new string[] { rateText, declineText, remindText };
    }

    public void SetAndroidAppUrl(string url) { m_url = url; }
    public void AddRateUsListener(Action callback) { m_rate += callback; }
    public void AddRemindListener(Action callback) { m_remind += callback; }
    public void AddDeclineListener(Action callback) { m_decline += callback; }
    public void AddDismissListener(Action callback) { m_dismiss += callback; }

    public void Show()
    {
        Console.WriteLine("[RateUs] " + m_title + " " + m_message + " [" + string.Join("] [", m_buttons) + "] " + m_url);
        shown = this;
    }

    // A tap on the button with this text: the dialog closes and that button's listener is called.
    public bool Answer(string button)
    {
        int index = Array.IndexOf(m_buttons, button);
        if (index < 0)
            return false;
        shown = null;
        (index == 0 ? m_rate : index == 1 ? m_decline : m_remind)();
        return true;
    }
}
