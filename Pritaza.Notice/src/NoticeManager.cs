using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Pritaza
{
    /// <summary>
    /// Downloads the notice list and all its images once, hands out page objects and opens the
    /// pop-up. The list is JSON:
    /// {"pages":[{"name":"…","images":[{"locale":"th","url":"…"}]}],"dot_selected":"…","dot_bg":"…"},
    /// each url relative to the list's own.
    /// </summary>
    public static class NoticeManager
    {
        const string POPUP_PATH = "NoticePopup";

        [Serializable]
        class NoticeList
        {
            public List<NoticePage> pages;
            public string dot_selected;
            public string dot_bg;
        }

        [Serializable]
        class NoticePage
        {
            public string name;
            public List<NoticeImage> images;
        }

        [Serializable]
        class NoticeImage
        {
            public string locale;
            public string url;
        }

        static NoticeList List;
        static Uri ListUrl;
        static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();
        static string Locale;
        static GameObject Popup;

        /// <summary>
        /// path is the list's URL (http, https or file). on_ready runs once the list and every image
        /// are in; a list that can't be read or parsed logs a warning and stays not ready.
        /// </summary>
        public static void Setup(string path, Action on_ready)
        {
            Clear();
            UnityWebRequest request = UnityWebRequest.Get(path);
            request.SendWebRequest().completed += (AsyncOperation op) =>
            {
                NoticeList list = null;
                try
                {
                    if (request.result == UnityWebRequest.Result.Success) list = JsonUtility.FromJson<NoticeList>(request.downloadHandler.text);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Notice: " + e.Message);
                }
                if (list == null || list.pages == null)
                {
                    Debug.LogWarning("Notice: cannot read the notice list at " + path);
                    return;
                }

                Uri list_url = new Uri(path);
                List<string> urls = new List<string>();
                foreach (NoticePage page in list.pages)
                {
                    foreach (NoticeImage image in page.images) urls.Add(image.url);
                }
                if (!string.IsNullOrEmpty(list.dot_selected)) urls.Add(list.dot_selected);
                if (!string.IsNullOrEmpty(list.dot_bg)) urls.Add(list.dot_bg);

                // One count per image, and one for the list itself, given back once every load has started.
                int left = urls.Count + 1;
                Action done = () =>
                {
                    if (--left > 0) return;
                    List = list;
                    ListUrl = list_url;
                    on_ready?.Invoke();
                };
                foreach (string url in urls) LoadSprite(new Uri(list_url, url), done);
                done();
            };
        }

        static void LoadSprite(Uri url, Action done)
        {
            UnityWebRequest request = UnityWebRequest.Get(url.AbsoluteUri);
            request.SendWebRequest().completed += (AsyncOperation op) =>
            {
                Texture2D texture = new Texture2D(2, 2);
                if (request.result == UnityWebRequest.Result.Success && texture.LoadImage(request.downloadHandler.data))
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = System.IO.Path.GetFileName(url.LocalPath);
                    Sprites[url.AbsoluteUri] = sprite;
                }
                else
                {
                    Debug.LogWarning("Notice: cannot load the image " + url);
                }
                done();
            };
        }

        static Sprite GetSprite(string url)
        {
            if (string.IsNullOrEmpty(url) || ListUrl == null) return null;
            Sprite sprite;
            return Sprites.TryGetValue(new Uri(ListUrl, url).AbsoluteUri, out sprite) ? sprite : null;
        }

        public static bool IsReady()
        {
            return List != null;
        }

        /// <summary>
        /// Ready, with at least one page, and no pop-up open.
        /// </summary>
        public static bool IsShowReady()
        {
            return IsReady() && Count() > 0 && Popup == null;
        }

        public static int Count()
        {
            return List == null ? 0 : List.pages.Count;
        }

        public static List<string> GetPagesName()
        {
            List<string> names = new List<string>();
            if (List != null) List.pages.ForEach(page => names.Add(page.name));
            return names;
        }

        /// <summary>
        /// A new object named after the page showing its image for the locale Show was given, or its
        /// first image where that locale has none.
        /// </summary>
        public static GameObject GetPage(int index)
        {
            NoticePage page = List.pages[index];
            NoticeImage image = page.images.Find(i => i.locale == Locale) ?? (page.images.Count > 0 ? page.images[0] : null);
            GameObject obj = new GameObject(page.name, typeof(RectTransform), typeof(Image));
            obj.GetComponent<Image>().sprite = GetSprite(image?.url);
            return obj;
        }

        public static Sprite GetDotSelectedImage()
        {
            return List == null ? null : GetSprite(List.dot_selected);
        }

        public static Sprite GetDotBgImage()
        {
            return List == null ? null : GetSprite(List.dot_bg);
        }

        /// <summary>
        /// Calls back with null and the pop-up, its close button wired to destroy it; when not
        /// show-ready, with the reason and null.
        /// </summary>
        public static void Show(string locale, Action<string, GameObject> on_complete)
        {
            if (!IsShowReady())
            {
                on_complete?.Invoke(!IsReady() ? "notices are not ready" : Popup != null ? "a notice pop-up is already open" : "there are no notices", null);
                return;
            }
            Locale = locale;
            GameObject popup = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(POPUP_PATH));
            popup.transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(() => UnityEngine.Object.Destroy(popup));
            Popup = popup;
            on_complete?.Invoke(null, popup);
        }

        /// <summary>
        /// Destroys an open pop-up and forgets the pages, so nothing is ready until the next Setup.
        /// </summary>
        public static void Clear()
        {
            if (Popup != null) UnityEngine.Object.Destroy(Popup);
            Popup = null;
            List = null;
            ListUrl = null;
            Sprites.Clear();
        }
    }
}
