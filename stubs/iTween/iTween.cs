// Stand-in for the outside iTween script, written from the calls Pritaza.Tween's Tween makes. Each
// call adds an iTween component to the target that, frame by frame, takes its position, localScale,
// the alpha of its Graphics or its AudioSource's volume and pitch from the current value to the
// given one (the From calls set the given value first and go back), then sends "oncomplete" by
// SendMessage. Arguments read: "time" or "speed", "delay", "easetype" (linear, easeOutExpo; another
// name is linear), "path", "onupdate", "oncomplete", "oncompleteparams", "oncompletetarget".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
    enum Kind { Move, Scale, Fade, Audio, Punch }

    Kind kind;
    Hashtable args;
    // The values the tween passes through, first to last; each kind keeps its value in a Vector3.
    Vector3[] route;
    float duration, delay, elapsed;
    bool easeOut;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, false); }
    public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Move, true); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, false); }
    public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Scale, true); }
    public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade, false); }
    public static void FadeFrom(GameObject target, Hashtable args) { Launch(target, args, Kind.Fade, true); }
    public static void AudioTo(GameObject target, Hashtable args) { Launch(target, args, Kind.Audio, false); }

    /// <summary>Shakes localScale by amount, dying away, and settles back where it started.</summary>
    public static void PunchScale(GameObject target, Vector3 amount, float time)
    {
        Launch(target, Hash("amount", amount, "time", time, "easetype", "linear"), Kind.Punch, false);
    }

    static void Launch(GameObject target, Hashtable args, Kind kind, bool from)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        Vector3 current = tween.Read();
        List<Vector3> route = new List<Vector3> { current };
        if (kind == Kind.Punch) route.Add(current + (Vector3)args["amount"]);
        else if (args["path"] is Vector3[] path) route.AddRange(path);
        else route.Add(tween.Given(current));
        if (from)
        {
            route.Reverse();
            tween.Write(route[0]);
        }
        tween.route = route.ToArray();
        float length = 0;
        for (int i = 1; i < route.Count; i++) length += Vector3.Distance(route[i - 1], route[i]);
        tween.duration = args.ContainsKey("time") ? Number(args, "time", 1) : args.ContainsKey("speed") ? length / Number(args, "speed", 1) : 1;
        tween.delay = Number(args, "delay", 0);
        tween.easeOut = (args["easetype"] as string ?? "easeOutExpo") == "easeOutExpo";
    }

    static float Number(Hashtable args, string key, float otherwise) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise; }

    /// <summary>The value the arguments ask for, each part the current one where they give none.</summary>
    Vector3 Given(Vector3 current)
    {
        switch (kind)
        {
            case Kind.Move: return (Vector3)args["position"];
            case Kind.Scale: return (Vector3)args["scale"];
            case Kind.Fade: return new Vector3(Number(args, "alpha", Number(args, "amount", current.x)), 0, 0);
            default: return new Vector3(Number(args, "volume", current.x), Number(args, "pitch", current.y), 0);
        }
    }

    Vector3 Read()
    {
        switch (kind)
        {
            case Kind.Move: return transform.position;
            case Kind.Fade:
                Graphic graphic = GetComponentInChildren<Graphic>();
                return new Vector3(graphic != null ? graphic.color.a : 1, 0, 0);
            case Kind.Audio:
                AudioSource source = GetComponent<AudioSource>();
                return new Vector3(source.volume, source.pitch, 0);
            default: return transform.localScale;
        }
    }

    void Write(Vector3 value)
    {
        switch (kind)
        {
            case Kind.Move: transform.position = value; break;
            case Kind.Fade:
                foreach (Graphic graphic in gameObject.GetComponentsInChildren<Graphic>())
                {
                    Color color = graphic.color;
                    color.a = value.x;
                    graphic.color = color;
                }
                break;
            case Kind.Audio:
                GetComponent<AudioSource>().volume = value.x;
                GetComponent<AudioSource>().pitch = value.y;
                break;
            default: transform.localScale = value; break;
        }
    }

    /// <summary>The point a fraction of the way along the route, by length.</summary>
    Vector3 Along(float fraction)
    {
        float length = 0;
        for (int i = 1; i < route.Length; i++) length += Vector3.Distance(route[i - 1], route[i]);
        float left = fraction * length;
        for (int i = 1; i < route.Length; i++)
        {
            float segment = Vector3.Distance(route[i - 1], route[i]);
            if (left <= segment && segment > 0) return Vector3.LerpUnclamped(route[i - 1], route[i], left / segment);
            left -= segment;
        }
        return route[route.Length - 1];
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        float t = duration <= 0 ? 1 : Mathf.Clamp01((elapsed - delay) / duration);
        if (kind == Kind.Punch) Write(route[0] + (route[1] - route[0]) * (Mathf.Sin(t * Mathf.PI * 6) * (1 - t)));
        else Write(t >= 1 ? route[route.Length - 1] : Along(easeOut ? 1 - Mathf.Pow(2, -10 * t) : t));
        if (args["onupdate"] is string onUpdate) gameObject.SendMessage(onUpdate, args["onupdateparams"], SendMessageOptions.DontRequireReceiver);
        if (t < 1) return;
        Destroy(this);
        GameObject target = args["oncompletetarget"] as GameObject ?? gameObject;
        if (args["oncomplete"] is string onComplete) target.SendMessage(onComplete, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
    }
}
