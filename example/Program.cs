// The example: does the game's and the player's part. It builds a small scene, wires each package's
// entry points to console commands and hands standard input to StandIn.Player.Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Pritaza;
using Pritaza.Auth.Selderio;
using Pritaza.UIToolkit.Setting;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// Lookup ignores case, so "MoveTo" and "moveto" reach the same handler. Each handler gets the
    /// split input line, with w[0] the command word and its arguments from w[1] on.
    /// </summary>
    static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);

    static void Main()
    {
        // With the invariant culture, the console output formats numbers with a '.' decimal point
        // on any machine, matching F's parsing.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        new GameObject("EventSystem", typeof(EventSystem));
        // Parent of every object AddTweens and AddPubSub make.
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        AddTweens(canvas);
        AddOpenUrl();
        AddPubSub(canvas);
        AddSignIn();
        AddNotices();
        // All packages are registered before the next line, so its list of commands.Keys names
        // every command.
        commands["panel"] = w => Console.WriteLine("panel settings: " + Settings.Instance.PanelSettings.name);
        // The first five words are not keys of commands, so they are left to Player.Run.
        Console.WriteLine("Commands: screen, click NAME, set NAME VALUE, wait SECONDS, quit, " + string.Join(", ", commands.Keys) + " (see README.md)");
        Player.Run(Console.In, Console.Out, commands);
    }

    static GameObject Make(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name, components);
        // Passing false keeps the new object's local position, rotation and scale, so it starts at
        // the canvas's origin rather than keeping world values.
        go.transform.SetParent(parent, false);
        return go;
    }

    static float F(string word) { return float.Parse(word, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Reads three numbers from w[at] on; "1 2 3" gives (1, 2, 3).
    /// </summary>
    static Vector3 V(string[] w, int at) { return new Vector3(F(w[at]), F(w[at + 1]), F(w[at + 2])); }

    /// <summary>Optional EASE and DELAY after the values; none gives Tween no options.</summary>
    static Tween.Options Options(string[] w, int at)
    {
        // For "moveto Cube 1 2 3 0.5 linear 0.2" with at = 6, ease is "linear" and delay 0.2.
        // Without the last word, delay is 0; with neither word, the result is null.
        return w.Length > at ? new Tween.Options { ease_type = w[at], delay = w.Length > at + 1 ? F(w[at + 1]) : 0 } : null;
    }

    static Tween.OnComplete Done(string[] w)
    {
        // The tween's oncomplete goes by name to TweenDone on TweenLog's Reporter, carrying the
        // whole command line under "call". The printout therefore shows which command finished.
        return new Tween.OnComplete { callback = "TweenDone", callback_params = new Hashtable { ["call"] = string.Join(" ", w) }, target = Player.Find("TweenLog") };
    }

    // Pritaza.Tween: Cube moves and scales, Panel fades, Music changes volume and pitch; TweenLog prints each oncomplete.
    static void AddTweens(Transform canvas)
    {
        Make("Cube", canvas);
        Make("Panel", canvas, typeof(RawImage));
        Make("Music", canvas, typeof(AudioSource));
        Make("TweenLog", canvas, typeof(Reporter));
        // w[1] names the object; a name Player.Find does not resolve fails with its name in the
        // message.
        GameObject O(string[] w) { return Player.Find(w[1]) ?? throw new ArgumentException("no active object " + w[1]); }
        // Joins every word after the command, so inspect can take a name containing spaces.
        GameObject Named(string[] w) { return O(new[] { "", string.Join(" ", w.Skip(1)) }); }
        // Moves the named object to w[2..4] over w[5], with optional ease and delay from w[6].
        commands["moveto"] = w => Tween.MoveTo(O(w), V(w, 2), F(w[5]), Options(w, 6), Done(w));
        commands["movefrom"] = w => Tween.MoveFrom(O(w), V(w, 2), F(w[5]), Options(w, 6), Done(w));
        commands["scaleto"] = w => Tween.ScaleTo(O(w), V(w, 2), F(w[5]), Options(w, 6), Done(w));
        commands["scalefrom"] = w => Tween.ScaleFrom(O(w), V(w, 2), F(w[5]), Options(w, 6), Done(w));
        // The fade and punch commands pass no Done, so TweenLog prints nothing when they finish.
        commands["fadeto"] = w => Tween.FadeTo(O(w), F(w[2]), F(w[3]), Options(w, 4));
        commands["fadefrom"] = w => Tween.FadeFrom(O(w), F(w[2]), F(w[3]), Options(w, 4));
        // Three numbers follow the name here, so Options starts at w[5].
        commands["audioto"] = w => Tween.AudioTo(O(w), F(w[2]), F(w[3]), F(w[4]), Options(w, 5), Done(w));
        commands["punchscale"] = w => Tween.PunchScale(O(w), V(w, 2), F(w[5]));
        // The number is cast to int, so "2.7" gives 2.
        commands["camerafadeadd"] = w => Tween.CameraFadeAdd(new Texture2D(1, 1), (int)F(w[1]));
        commands["camerafadeto"] = w => Tween.CameraFadeTo(F(w[1]), F(w[2]), Options(w, 3), Done(w));
        commands["camerafadefrom"] = w => Tween.CameraFadeFrom(F(w[1]), F(w[2]), Options(w, 3), Done(w));
        commands["inspect"] = w =>
        {
            GameObject go = Named(w);
            Graphic graphic = go.GetComponent<Graphic>();
            AudioSource audio = go.GetComponent<AudioSource>();
            // Alpha, volume and pitch show at most three decimals (0.33333 prints 0.333); a
            // missing Graphic or AudioSource prints "-".
            Console.WriteLine("{0}: position {1} scale {2} alpha {3} volume {4} pitch {5}", go.name, go.transform.position, go.transform.localScale,
                graphic != null ? graphic.color.a.ToString("0.###") : "-", audio != null ? audio.volume.ToString("0.###") : "-", audio != null ? audio.pitch.ToString("0.###") : "-");
        };
    }

    // Pritaza.OpenUrl: the URL or mail goes to Application.OpenURL, which prints it.
    static void AddOpenUrl()
    {
        commands["open"] = w => OpenUrlExtension.OpenUrl(w[1]);
        // The words after w[2] are joined with single spaces into the last argument.
        commands["mailto"] = w => OpenUrlExtension.SendEmail(w[1], w[2], string.Join(" ", w.Skip(3)));
    }

    // Pritaza.PubSub: a Button, a Slider and a Toggle published through PubSub values into Texts.
    static void AddPubSub(Transform canvas)
    {
        PubSubValue<int> clicks = new PubSubValue<int>(0);
        PubSubValue<float> volume = new PubSubValue<float>(0);
        NotificationValue<bool> mute = new NotificationValue<bool>();
        // Each click sets clicks to its current count plus one, and the subscriber below rewrites
        // ClicksText.
        Make("AddButton", canvas, typeof(Button)).GetComponent<Button>().ToPubSub().Subscribe(b => clicks.SetValue(clicks + 1));
        Text clicksText = Make("ClicksText", canvas, typeof(Text)).GetComponent<Text>();
        clicks.Subscribe(n => clicksText.text = "clicks: " + n);
        Make("VolumeSlider", canvas, typeof(Slider)).GetComponent<Slider>().ToPubSub().Subscribe(volume.SetValue);
        Text volumeText = Make("VolumeText", canvas, typeof(Text)).GetComponent<Text>();
        volume.Subscribe(v => volumeText.text = "volume: " + v);
        Make("MuteToggle", canvas, typeof(Toggle)).GetComponent<Toggle>().ToPubSub().Subscribe(mute.SetValue);
        Text muteText = Make("MuteText", canvas, typeof(Text)).GetComponent<Text>();
        muteText.text = "sound on";
        mute.Subscribe(on => muteText.text = on ? "muted" : "sound on");
    }

    // Pritaza.Auth.Selderio: the sign-in server stand-in listens at API.BaseUrl and knows app id "test"; its mail is printed.
    static void AddSignIn()
    {
        // The example keeps going when Start fails, such as when the address is taken; sign-in
        // calls then reach no listener.
        SignInServer server = new SignInServer(API.BaseUrl, new[] { "test" });
        try
        {
            server.Start();
        }
        catch (Exception e)
        {
            Console.WriteLine("The sign-in server stand-in could not start at " + API.BaseUrl + ": " + e.Message);
        }
        // expiresIn is formatted with the universal sortable pattern, so it is a point in time
        // here, unlike API.LoginTokenResult's count of seconds. The token prints only as yes or
        // no.
        Action<SELDERIOID.LoginResult> print = r => Console.WriteLine("login result: status {0}, email {1}, token {2}, expires {3:u}",
            r.status, r.email ?? "-", r.accessToken != null ? "yes" : "no", r.expiresIn);
        commands["login"] = w => SELDERIOID.Login(w[1], print);
        commands["register"] = w => SELDERIOID.Register(w[1], print);
        commands["logout"] = w => SELDERIOID.Logout();
        commands["loggedin"] = w => Console.WriteLine(SELDERIOID.IsLoggedIn() ? "logged in" : "not logged in");
        // "server stop" closes the listener; any other second word starts it again, with accounts
        // and pending requests kept.
        commands["server"] = w =>
        {
            if (w[1] == "stop") server.Stop();
            else server.Start();
        };
    }

    // Pritaza.Notice: a notice list from a path or URL, then its pop-up for a locale; NoticeReady's count is printed.
    static void AddNotices()
    {
        // Subscribed before any notice command, so every NoticeReady value is printed.
        Notice.Notify.NoticeReady.Subscribe(count => Console.WriteLine("NoticeReady: " + count));
        commands["notice"] = w => Notice.Setup(w[1].Contains("://") ? w[1] : new Uri(Path.GetFullPath(w[1])).AbsoluteUri,
            () => Console.WriteLine("notices ready: " + string.Join(", ", Notice.GetPagesName())));
        // w[1] is the locale; the optional w[2] gives the ratio, 16 / 9 (about 1.778) when absent.
        // A null error means the pop-up opened.
        commands["notices"] = w => Notice.Show(w[1], (string error) => Console.WriteLine(error ?? "notice pop-up opened"), w.Length > 2 ? F(w[2]) : 16 / 9f);
    }
}

/// <summary>Receives a tween's oncomplete by SendMessage and prints it.</summary>
class Reporter : MonoBehaviour
{
    /// <summary>
    /// "call" holds the command line Done stored.
    /// </summary>
    void TweenDone(Hashtable parameters) { Console.WriteLine("oncomplete: " + parameters["call"]); }
}
