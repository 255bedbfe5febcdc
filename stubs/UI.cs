// Stand-in of the game's windows and immediate-mode widgets, headless: each pass records what a
// window draws (kind, rectangle in window coordinates, text), and a click or typed text handed in
// through Click / Type is seen by the widget drawn under it in the next pass.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public abstract class Window
    {
        /// <summary>
        /// The stub never reads these four flags. It draws no close X, closes on no key and lets
        /// input reach every window, while the game honours each flag, closing on Enter or Escape
        /// where allowed.
        /// </summary>
        public bool doCloseX;
        public bool closeOnAccept = true;
        public bool closeOnCancel = true;
        public bool absorbInputAroundWindow;
        public string optionalTitle;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        public abstract void DoWindowContents(Rect inRect);

        public virtual void PostClose()
        {
        }

        public void Close() => Find.WindowStack.TryRemove(this);
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window) => Windows.Add(window);

        public bool TryRemove(Window window)
        {
            if (!Windows.Remove(window))
            {
                return false;
            }

            window.PostClose();
            return true;
        }

        public bool IsOpen<T>() => Windows.OfType<T>().Any();

        /// <summary>With input pending, runs one pass that handles it, then a pass that draws the result.</summary>
        public void WindowStackOnGUI()
        {
            if (Widgets.InputPending)
            {
                DrawAll();
                Widgets.ClearInput();
            }

            DrawAll();
        }

        private void DrawAll()
        {
            Widgets.drawn.Clear();
            foreach (Window window in Windows.ToList())
            {
                Widgets.Record("Title", default, window.optionalTitle);
                window.DoWindowContents(new Rect(0f, 0f, window.InitialSize.x - 36f, window.InitialSize.y - 36f));
            }
        }
    }

    public class Drawn
    {
        public string kind;
        public Rect rect;
        public string text;
        public bool enabled;

        public override string ToString() => kind + " '" + text + "'" + (enabled ? string.Empty : " (disabled)");
    }

    public enum GameFont { Tiny, Small, Medium }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;
    }

    public static class TooltipHandler
    {
        /// <summary>
        /// Records the tip on every pass, whether or not the mouse is over the rectangle; the game
        /// shows a tip only while it is hovered.
        /// </summary>
        public static void TipRegion(Rect rect, string tip) => Widgets.Record("Tip", rect, tip);
    }

    public static class Widgets
    {
        public static readonly Texture2D CheckboxPartialTex = new Texture2D { name = "CheckboxPartial" };
        public static readonly List<Drawn> drawn = new List<Drawn>();
        private static readonly Stack<Vector2> offsets = new Stack<Vector2>();
        private static Vector2 offset;
        private static Vector2? clickAt;
        private static Vector2? typeAt;
        private static string typedText;

        public static bool InputPending => clickAt != null || typeAt != null;

        public static void Click(Drawn target) => clickAt = target.rect.center;

        public static void Type(Drawn target, string text)
        {
            typeAt = target.rect.center;
            typedText = text;
        }

        public static void ClearInput() => clickAt = typeAt = null;

        public static Drawn Record(string kind, Rect rect, string text)
        {
            Drawn item = new Drawn { kind = kind, rect = new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height), text = text, enabled = GUI.enabled };
            drawn.Add(item);
            return item;
        }

        public static void Label(Rect rect, string label) => Record("Label", rect, label);

        public static bool ButtonText(Rect rect, string label) => Clicked(Record("Button", rect, label));

        public static bool ButtonInvisible(Rect rect) => Clicked(Record("Invisible", rect, null));

        public static void Checkbox(Vector2 topLeft, ref bool checkOn, float size, bool disabled)
        {
            if (Clicked(Record("Checkbox", new Rect(topLeft.x, topLeft.y, size, size), checkOn ? "on" : "off")) && !disabled)
            {
                checkOn = !checkOn;
            }
        }

        public static void CheckboxLabeled(Rect rect, string label, ref bool checkOn)
        {
            if (Clicked(Record("CheckboxLabeled", rect, label + (checkOn ? " [x]" : " [ ]"))))
            {
                checkOn = !checkOn;
            }
        }

        public static string TextField(Rect rect, string text)
        {
            Drawn item = Record("TextField", rect, text);
            if (typeAt != null && item.rect.Contains(typeAt.Value) && GUI.enabled)
            {
                item.text = text = typedText;
            }

            return text;
        }

        /// <summary>Keeps the typed text in the buffer and the parsed value, clamped to min..max, in val.</summary>
        public static void TextFieldNumeric(Rect rect, ref int val, ref string buffer, float min = 0f, float max = 1E+09f)
        {
            buffer = TextField(rect, buffer ?? Scribe.ToText(val));
            if (int.TryParse(buffer, out int parsed))
            {
                val = (int)Mathf.Clamp(parsed, min, max);
                if (val != parsed)
                {
                    buffer = Scribe.ToText(val);
                }
            }
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
        {
            offsets.Push(offset);
            offset += outRect.position - scrollPosition;
        }

        public static void EndScrollView() => offset = offsets.Pop();

        /// <summary>
        /// Draws and records nothing, here and in the two empty methods below, while the game
        /// paints the section background, the mouseover highlight and the shaded row.
        /// </summary>
        public static void DrawMenuSection(Rect rect)
        {
        }

        public static void DrawHighlightIfMouseover(Rect rect)
        {
        }

        public static void DrawAltRect(Rect rect)
        {
        }

        private static bool Clicked(Drawn item) => clickAt != null && item.rect.Contains(clickAt.Value) && GUI.enabled;
    }
}
