/*
 * Runs a horizontal, wrap-around carousel of notice pages with a row of page dots. It keeps three
 * page objects side by side (left, centre, right), each one view width apart. A drag moves all
 * three, and objects are recycled as the centre page passes half a width. When the drag ends,
 * coroutines ease the objects to the nearest layout. Each page's index is stored in its GameObject
 * name after a '#', and CurIndex, the dots and the _OnView callback are updated from that. Setup
 * must run before any drag or dot click, because every path indexes Objs[0..2].
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Pritaza
{
    public class ControlSlider : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        [SerializeField] Transform Rect;
        [SerializeField] Transform DotRoot;
        [SerializeField] Transform TemplateDot;
        [SerializeField] RectTransform ControlView;
        /// <summary>
        /// Snap speed in canvas units per second; a page 600 units from its target takes 600 / 500
        /// = 1.2 s to settle.
        /// </summary>
        float SPEED = 500f;
        const int OBJECT_MAX = 3;
        /// <summary>
        /// Width-to-height ratio handed to each page's RectRatioFitter; Setup replaces this
        /// default.
        /// </summary>
        float Ratio = 16 / 9f;

        Vector2 StartPosition = Vector2.zero;
        Vector2 CurrentPosition = Vector2.zero;
        /// <summary>
        /// Holds the left, centre and right page in that order, and every method reads Objs[1] as
        /// the centre.
        /// </summary>
        List<GameObject> Objs = new List<GameObject>();
        /// <summary>
        /// Page index of the centred page; the dot click handler compares against it to decide
        /// direction.
        /// </summary>
        int CurIndex = 0;

        /// <summary>
        /// Snap coroutines of the last release, one per slot; null once cleared, so a new drag or
        /// dot click can stop them first.
        /// </summary>
        Coroutine[] Task;

        System.Action<string> _OnView;
        protected void Start()
        {
            TemplateDot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Order matters: the view is sized before pages are placed at multiples of its width, and
        /// the dots are built last with CurIndex selected.
        /// </summary>
        public void Setup(System.Action<string> on_view, float ratio)
        {
            _OnView = on_view;
            Ratio = ratio;
            RecalculateRect();
            InitObjectView();
            BuildDot(CurIndex);
        }

        #region IBeginDragHandler, IDragHandler, IEndDragHandler implementations

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Runs before the running snap is stopped, so recycling and neighbour repair use
            // wherever that animation left the pages.
            Prepare();
            ClearMovingObjects();

            StartPosition = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            CurrentPosition = eventData.position;
            // The screen-pixel delta is divided by the canvas scale factor to give canvas units,
            // the same space as anchoredPosition.
            MovingObjects(eventData.delta.x / GetComponentInParent<Canvas>().scaleFactor);

            UpdateObjectView();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Uses the total drag since OnBeginDrag, not the last delta, to choose which page to
            // settle on.
            MovingObjectsToTarget(GetCurrentDragSize());

            StartPosition = Vector2.zero;
            CurrentPosition = Vector2.zero;
        }

        #endregion

        void RecalculateRect()
        {
            ControlView.sizeDelta = GetComponent<RectTransform>().sizeDelta;
        }

        /// <summary>
        /// Wraps any integer into 0..Count-1 using C#'s sign-keeping remainder: with 5 pages, -1
        /// gives 4 and 7 gives 2. A page count of zero throws DivideByZeroException.
        /// </summary>
        int Index(int v)
        {
            int length = Notice.Count();
            v %= length;
            if (v < 0) return length + v;
            if (v >= length) return v - length;
            return v;
        }

        GameObject CreateObject(int idx, System.Action<GameObject> on_update_ratio, float pos, int order)
        {
            GameObject obj = Notice.GetPage(idx);
            // GetObjectName and GetObjectIndex split the name at '#', so this works as long as the
            // page name itself has no '#'.
            obj.name = string.Format("{0}#{1}", obj.name, idx);
            obj.transform.SetParent(Rect.transform, false);
            obj.AddComponent<RectRatioFitter>().Setup(Rect.parent, Ratio, on_update_ratio);
            RectTransform rt = obj.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(pos, rt.anchoredPosition.y);
            // The slot order also sets the draw order among the siblings under Rect.
            rt.SetSiblingIndex(order);
            obj.SetActive(true);
            Canvas.ForceUpdateCanvases();
            return obj;
        }

        /// <summary>
        /// With 5 pages this creates pages 4, 0 and 1 at x = -w, 0 and +w, where w is the view
        /// width, then reports page 0 as viewed.
        /// </summary>
        void InitObjectView()
        {
            float obj_size = GetViewSize();
            for (int i = 0; i < OBJECT_MAX; ++i)
            {
                int pos = i - 1;
                int idx = Index(pos);
                GameObject obj = CreateObject(idx, null, pos * obj_size, i);
                Objs.Add(obj);
            }
            _OnView?.Invoke(GetObjectName(Objs[1]));
        }

        void UpdateObjectView()
        {
            float obj_size = GetViewSize();
            float view_size = obj_size / 2;
            GameObject cur = Objs[1];
            float position = GetObjectPosition(cur);
            int index = GetObjectIndex(cur);

            // Once the centre page is more than half a width to the right, the old left page is
            // nearest the middle. A page two before the old centre is made on the far left, and
            // the far-right object is destroyed to keep three slots. The else branch mirrors this
            // for the left.
            if (position > 0 && position > view_size)
            {
                Objs.Insert(0, CreateObject(Index(index - 2), null, position - (obj_size * 2), 0));
                DestroyImmediate(Objs[Objs.Count - 1]);
                Objs.RemoveAt(Objs.Count - 1);
            }
            else if (position < 0 && position < -view_size)
            {
                Objs.Add(CreateObject(Index(index + 2), null, position + (obj_size * 2), Objs.Count));
                DestroyImmediate(Objs[0]);
                Objs.RemoveAt(0);
            }
        }

        /// <summary>
        /// Makes sure the side slots hold centre-1 and centre+1 (wrapped). A dot click can leave a
        /// non-adjacent page beside the centre, and this puts the normal neighbour back before
        /// dragging.
        /// </summary>
        void Prepare()
        {
            UpdateObjectView();
            GameObject cur = Objs[1];
            int index = GetObjectIndex(cur);
            int idx_left = Index(index - 1);
            if (GetObjectIndex(Objs[0]) != idx_left) ReplaceLeft(idx_left);
            int idx_right = Index(index + 1);
            if (GetObjectIndex(Objs[2]) != idx_right) ReplaceRight(idx_right);
        }

        void ReplaceLeft(int index)
        {
            float obj_size = GetViewSize();
            GameObject cur = Objs[1];
            float position = GetObjectPosition(cur);
            GameObject old = Objs[0];
            // The new page takes the old one's sibling index so the draw order stays the same.
            Objs[0] = CreateObject(index, null, position - obj_size, old.GetComponent<RectTransform>().GetSiblingIndex());
            DestroyImmediate(old);
        }

        void ReplaceRight(int index)
        {
            float obj_size = GetViewSize();
            GameObject cur = Objs[1];
            float position = GetObjectPosition(cur);
            GameObject old = Objs[Objs.Count - 1];
            Objs[Objs.Count - 1] = CreateObject(index, null, position + obj_size, old.GetComponent<RectTransform>().GetSiblingIndex());
            DestroyImmediate(old);
        }

        void MovingObjects(float size)
        {
            foreach (var item in Objs)
            {
                Vector2 v = item.GetComponent<RectTransform>().anchoredPosition;
                item.GetComponent<RectTransform>().anchoredPosition = new Vector2(v.x + size, v.y);
            }
        }

        string GetObjectName(GameObject obj)
        {
            return obj.name.Split('#')[0];
        }

        int GetObjectIndex(GameObject obj)
        {
            return int.Parse(obj.name.Split('#')[1]);
        }

        int GetObjectMax()
        {
            int count = Notice.Count();
            if (count <= OBJECT_MAX) return count;
            return OBJECT_MAX;
        }

        float GetCurrentDragSize()
        {
            return (CurrentPosition - StartPosition).x / GetComponentInParent<Canvas>().scaleFactor;
        }

        float GetObjectPosition(GameObject obj)
        {
            return obj.GetComponent<RectTransform>().anchoredPosition.x;
        }

        float GetViewSize()
        {
            return Rect.GetComponent<RectTransform>().rect.width;
        }

        void ClearMovingObjects()
        {
            if (Task == null)
            {
                return;
            }
            foreach (var item in Task)
            {
                StopCoroutine(item);
            }
            Task = null;
        }

        void MovingObjectsToTarget(float drag_size)
        {
            // One coroutine per slot, indexed the same as Objs.
            Task = new Coroutine[OBJECT_MAX];

            float obj_size = GetViewSize();
            float gap_size = obj_size / 12;
            float[] position = { -1, 0, 1 };
            System.Action<GameObject> on_view = (GameObject obj) => { _OnView?.Invoke(GetObjectName(obj)); };
            System.Action<GameObject>[] on_done = new System.Action<GameObject>[OBJECT_MAX];

            // The page is changed only when the drag passes one twelfth of the width: with a width
            // of 1200, a drag of +150 (>100) brings the left page to the centre, and +80 snaps
            // back to -1, 0, 1.
            if (drag_size > gap_size)
            {
                position = new float[] { 0, 1, 2 };
                // CurIndex is set before MoveDot turns the dot on, so the dot's own listener sees
                // an equal index and returns without starting a second move.
                CurIndex = GetObjectIndex(Objs[0]);
                on_done[0] = on_view;
                MoveDot(CurIndex);
            }
            else if (drag_size < -gap_size)
            {
                position = new float[] { -2, -1, 0 };
                CurIndex = GetObjectIndex(Objs[2]);
                on_done[2] = on_view;
                MoveDot(CurIndex);
            }

            for (int i = 0; i < Objs.Count; ++i)
            {
                // Each slot's target is its layout multiple times the width; with 1200 and a right
                // swipe the targets are 0, 1200 and 2400.
                float target = position[i] * obj_size;
                Task[i] = StartCoroutine(MovingObjectToTarget(Objs[i], target, on_done[i]));
            }
        }

        IEnumerator MovingObjectToTarget(GameObject obj, float target, System.Action<GameObject> callback)
        {
            float position = GetObjectPosition(obj);
            float diff = Mathf.Abs(target - position);
            float max_time = diff / SPEED;
            float cur = 0;

            while (cur < max_time)
            {
                cur += Time.deltaTime;

                // Clamped so the last step lands exactly on the target, where ExpoOut returns 1.
                if (cur > max_time) cur = max_time;

                // Eases from the start position captured when the coroutine started, not from the
                // last frame's position.
                float frac = NoticeHelper.GetFraction(cur, max_time, NoticeHelper.InterpolateFuntion.ExpoOut);

                float pos = Mathf.Lerp(position, target, frac);

                RectTransform rt = obj.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(pos, rt.anchoredPosition.y);

                yield return new WaitForEndOfFrame();
            }

            callback?.Invoke(obj);
        }

        /// <summary>
        /// Builds one dot per page, named by its page index so MoveDot can find it under DotRoot.
        /// </summary>
        void BuildDot(int idx)
        {
            int cnt = Notice.Count();
            for (int i = 0; i < cnt; ++i)
            {
                GameObject obj = Instantiate(TemplateDot.gameObject, TemplateDot.parent);
                int index = i;
                obj.name = index.ToString();
                Toggle toggle = obj.GetComponent<Toggle>();

                Sprite selected_img = NoticeManager.GetDotSelectedImage();
                if (selected_img != null)
                {
                    Image s_image = toggle.graphic.gameObject.GetComponent<Image>();
                    if (s_image != null) s_image.sprite = selected_img;
                }

                Sprite bg_img = NoticeManager.GetDotBgImage();
                if (bg_img != null)
                {
                    Image bg_image = toggle.targetGraphic.gameObject.GetComponent<Image>();
                    if (bg_image != null) bg_image.sprite = bg_img;
                }

                toggle.onValueChanged.AddListener((bool v) =>
                {
                    if (v)
                    {
                        // Turning on the dot of the page already centred does nothing, and that
                        // includes the isOn set made by MoveDot.
                        if (CurIndex == index) return;

                        UpdateObjectView();
                        float objSize = GetViewSize();
                        GameObject cur = Objs[1];
                        float position = GetObjectPosition(cur);
                        float gap = objSize / 12;

                        ClearMovingObjects();

                        if (index < CurIndex)
                        {
                            ReplaceLeft(index);
                            // Puts the chosen page in the side slot it should come from, then acts
                            // as a release just past the one-twelfth threshold so the normal snap
                            // slides it into the centre.
                            MovingObjectsToTarget(gap + 1);
                        }
                        else if (index > CurIndex)
                        {
                            ReplaceRight(index);
                            MovingObjectsToTarget(-(gap + 1));
                        }
                    }
                });

                // Set after the listener is attached; for the selected dot, index equals CurIndex,
                // so the listener returns at once.
                toggle.isOn = index == idx;
                obj.SetActive(true);
            }
        }

        void MoveDot(int index)
        {
            Toggle toggle = DotRoot.Find(index.ToString()).GetComponent<Toggle>();

            toggle.isOn = true;
        }

    }
}
