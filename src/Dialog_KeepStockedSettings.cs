/*
 * Edits a draft copy of one storage target's keep-stocked settings and only writes it back when
 * Apply is pressed. The constructor copies the saved enabled flag and entries into the draft. Each
 * frame lays out the header controls, a scrollable tree of the categories and things the target's
 * storage filter allows, and a footer. Rows add or remove draft entries and edit their target
 * counts through per-entry text buffers. Apply serializes the draft and passes it to
 * KeepStockedActions. The tree's height is measured by a recursive pass that must use the same
 * search and expansion rules as the drawing pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace KeepStocked;

public sealed class Dialog_KeepStockedSettings : Window
{
    /// <summary>
    /// Shared by the drawing and measuring passes, so the scroll view height matches the rows
    /// actually drawn.
    /// </summary>
    private const float RowHeight = 30f;

    private const float IndentWidth = 18f;

    private readonly ISlotGroupParent target;

    private readonly KeepStockedData data;

    /// <summary>
    /// Computed once in the constructor; RefreshOpenDialogsForTarget matches open windows against
    /// it.
    /// </summary>
    private readonly string targetLoadId;

    /// <summary>
    /// Raw text of each count field, keyed by entry identity, so partly typed input survives
    /// between frames; entries are removed here whenever their draft entry goes away.
    /// </summary>
    private readonly Dictionary<DraftEntry, string> countBuffers = new Dictionary<DraftEntry, string>();

    /// <summary>
    /// A category with no key here counts as collapsed.
    /// </summary>
    private readonly Dictionary<ThingCategoryDef, bool> expandedCategories = new Dictionary<ThingCategoryDef, bool>();

    /// <summary>
    /// Edits are made here, not on data.entries; EnsureDraftEntry checks for an existing entry
    /// before adding one.
    /// </summary>
    private readonly List<DraftEntry> draftEntries = new List<DraftEntry>();

    private Vector2 scrollPosition;

    private bool draftEnabled;

    private string searchText = string.Empty;

    /// <summary>
    /// Reset at the start of each DrawTree and bumped for each drawn row, so alternate shading
    /// follows visible rows rather than tree position.
    /// </summary>
    private int visibleRowIndex;

    public override Vector2 InitialSize => new Vector2(560f, 720f);

    public Dialog_KeepStockedSettings(ISlotGroupParent target, KeepStockedData data)
    {
        this.target = target;
        this.data = data;
        // Set before ReloadDraftFromData so the window can be matched for refreshes from the
        // start.
        targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
        ReloadDraftFromData();
        doCloseX = true;
        // The accept key does not close the window, so edits are only saved through the Apply
        // button.
        closeOnAccept = false;
        closeOnCancel = true;
        absorbInputAroundWindow = true;
        optionalTitle = "KeepStocked_WindowTitle".Translate();
    }

    public override void DoWindowContents(Rect inRect)
    {
        // Each block is placed by raising rect.yMin by its height plus a gap, e.g. a 28px label
        // plus 6px gives 34.
        Text.Font = GameFont.Medium;
        Rect rect = inRect;
        Widgets.Label(new Rect(rect.x, rect.y, rect.width, 28f), "KeepStocked_TargetLabel".Translate(target.SlotYielderLabel()));
        rect.yMin += 34f;
        Widgets.CheckboxLabeled(new Rect(rect.x, rect.y, rect.width, 28f), "KeepStocked_EnableLabel".Translate(), ref draftEnabled);
        rect.yMin += 34f;
        Rect topButtonsRect = new Rect(rect.x, rect.y, rect.width, 30f);
        DrawTopButtons(topButtonsRect);
        rect.yMin += 36f;
        Rect searchRect = new Rect(rect.x, rect.y, rect.width, 30f);
        searchText = Widgets.TextField(searchRect, searchText);
        rect.yMin += 36f;
        Text.Font = GameFont.Small;
        Widgets.Label(new Rect(rect.x, rect.y, rect.width, 34f), "KeepStocked_FilterHint".Translate());
        Text.Font = GameFont.Medium;
        rect.yMin += 38f;
        // The footer is pinned to the bottom of the window, and the tree takes the space between
        // the filter hint and the footer, less an 8px gap.
        Rect footerRect = new Rect(rect.x, inRect.yMax - 38f, rect.width, 32f);
        Rect outRect = new Rect(rect.x, rect.y, rect.width, footerRect.y - rect.y - 8f);
        DrawTree(outRect);
        DrawFooter(footerRect);
    }

    public override void PostClose()
    {
        base.PostClose();
        // Tells the map's haulables lister that this slot group changed, so the haul check re-runs
        // against the new settings; skipped when the target or its map is gone.
        target?.Map?.listerHaulables.Notify_SlotGroupChanged(target.GetSlotGroup());
    }

    /// <summary>
    /// Does nothing without a window stack or id. Reloading throws away any unapplied edits in the
    /// matching windows.
    /// </summary>
    public static void RefreshOpenDialogsForTarget(string targetLoadId)
    {
        if (Find.WindowStack == null || targetLoadId.NullOrEmpty())
        {
            return;
        }

        IList<Window> windows = Find.WindowStack.Windows;
        for (int i = 0; i < windows.Count; i++)
        {
            if (windows[i] is Dialog_KeepStockedSettings dialog && dialog.targetLoadId == targetLoadId)
            {
                dialog.ReloadDraftFromData();
            }
        }
    }

    private void DrawTopButtons(Rect rect)
    {
        // Splits the row into two equal buttons with a 4px gap between them.
        float width = (rect.width / 2f) - 2f;
        Rect clearAllRect = new Rect(rect.x, rect.y, width, rect.height);
        Rect allowAllRect = new Rect(clearAllRect.xMax + 4f, rect.y, width, rect.height);
        // Clears only the draft; the saved data is unchanged until Apply.
        if (Widgets.ButtonText(clearAllRect, "ClearAll".Translate()))
        {
            draftEntries.Clear();
            countBuffers.Clear();
        }

        if (!Widgets.ButtonText(allowAllRect, "AllowAll".Translate()))
        {
            return;
        }

        // Adds every allowed def with the default count; defs already in the draft keep their
        // counts.
        HashSet<ThingDef> allowedDefs = GetAllowedDefs();
        foreach (ThingDef def in allowedDefs)
        {
            EnsureDraftEntry(def);
        }
    }

    private void DrawTree(Rect rect)
    {
        Widgets.DrawMenuSection(rect);
        // Recomputed every frame, so changes to the target's storage filter show up while the
        // window is open.
        HashSet<ThingDef> allowedDefs = GetAllowedDefs();
        List<ThingCategoryDef> rootCategories = GetRootCategories(allowedDefs);
        List<ThingDef> rootThings = GetRootThings(allowedDefs);
        // The full content height must be known before BeginScrollView, so it is measured in a
        // separate pass.
        float viewHeight = CalculateViewHeight(rootCategories, rootThings, allowedDefs);
        Rect scrollRect = rect.ContractedBy(6f);
        // 16px is left for the scrollbar, and the view is at least as tall as the visible area.
        Rect viewRect = new Rect(0f, 0f, scrollRect.width - 16f, Mathf.Max(viewHeight, scrollRect.height - 4f));
        Widgets.BeginScrollView(scrollRect, ref scrollPosition, viewRect);
        float curY = 0f;
        visibleRowIndex = 0;
        if (rootCategories.Count == 0 && rootThings.Count == 0)
        {
            Text.Anchor = TextAnchor.MiddleCenter;
            Widgets.Label(new Rect(0f, 0f, viewRect.width, 32f), "KeepStocked_NoAvailableItems".Translate());
            Text.Anchor = TextAnchor.UpperLeft;
        }
        else
        {
            for (int i = 0; i < rootCategories.Count; i++)
            {
                DrawCategory(rootCategories[i], allowedDefs, 0, ref curY, viewRect.width);
            }

            for (int j = 0; j < rootThings.Count; j++)
            {
                DrawThingRow(rootThings[j], 0, ref curY, viewRect.width);
            }
        }

        Widgets.EndScrollView();
    }

    private void DrawCategory(ThingCategoryDef category, HashSet<ThingDef> allowedDefs, int depth, ref float curY, float width)
    {
        // A hidden category draws nothing and does not advance curY or the stripe index.
        if (!CategoryMatchesSearch(category, allowedDefs))
        {
            return;
        }

        Rect rowRect = new Rect(depth * IndentWidth, curY, width - depth * IndentWidth, RowHeight);
        DrawRowBackground(rowRect);
        Widgets.DrawHighlightIfMouseover(rowRect);
        bool expanded = IsExpanded(category);
        // Any search text forces matching categories open, whatever their stored expansion state.
        bool searching = !searchText.NullOrEmpty();
        bool showChildren = searching || expanded;
        Rect expanderRect = new Rect(rowRect.x, rowRect.y + 5f, IndentWidth, IndentWidth);
        if (Widgets.ButtonInvisible(expanderRect))
        {
            // The toggle flips the stored state, not the search-forced one, so clearing the search
            // restores the user's choice.
            expandedCategories[category] = !expanded;
        }

        DrawExpanderIcon(expanderRect, showChildren);
        Rect labelRect = new Rect(expanderRect.xMax + 4f, rowRect.y + 4f, rowRect.width - 140f, 20f);
        Widgets.Label(labelRect, category.LabelCap);
        Rect checkboxRect = new Rect(rowRect.xMax - 26f, rowRect.y + 2f, 24f, 24f);
        CategorySelectionState categorySelectionState = GetCategorySelectionState(category, allowedDefs);
        DrawSelectionStatus(checkboxRect, categorySelectionState);
        if (Widgets.ButtonInvisible(checkboxRect))
        {
            // Clicking a fully selected category clears it; clicking a None or Partial one selects
            // every allowed thing under it.
            SetCategorySelected(category, allowedDefs, categorySelectionState != CategorySelectionState.All);
        }

        curY += RowHeight;
        visibleRowIndex++;
        if (!showChildren)
        {
            return;
        }

        // The same query and ordering as MeasureCategoryHeight, so the measured height matches.
        List<ThingCategoryDef> childCategories = (from child in category.childCategories
                                                  where CategoryHasAllowedContent(child, allowedDefs)
                                                  orderby child.label
                                                  select child).ToList();
        for (int i = 0; i < childCategories.Count; i++)
        {
            DrawCategory(childCategories[i], allowedDefs, depth + 1, ref curY, width);
        }

        // Things must be both allowed and matching the search, the same filter the measuring pass
        // counts.
        List<ThingDef> childThings = (from def in category.SortedChildThingDefs
                                      where allowedDefs.Contains(def)
                                      where ThingMatchesSearch(def)
                                      select def).ToList();
        for (int i = 0; i < childThings.Count; i++)
        {
            DrawThingRow(childThings[i], depth + 1, ref curY, width);
        }
    }

    private void DrawThingRow(ThingDef thingDef, int depth, ref float curY, float width)
    {
        if (!ThingMatchesSearch(thingDef))
        {
            return;
        }

        DraftEntry draftEntry = GetDraftEntry(thingDef);
        bool selected = draftEntry != null;
        Rect rowRect = new Rect(depth * IndentWidth, curY, width - depth * IndentWidth, RowHeight);
        DrawRowBackground(rowRect);
        Widgets.DrawHighlightIfMouseover(rowRect);
        Rect iconRect = new Rect(rowRect.x + 4f, rowRect.y + 3f, 24f, 24f);
        DrawThingIcon(iconRect, thingDef);
        Rect labelRect = new Rect(iconRect.xMax + 6f, rowRect.y + 5f, rowRect.width - 180f, 22f);
        Widgets.Label(labelRect, thingDef.LabelCap);
        // The current amount comes from a temporary entry that carries only the def, and is shown
        // as the row tooltip.
        int currentAmount = data.CountMatchingThings(target, new KeepStockedEntry
        {
            thingDef = thingDef
        });
        TooltipHandler.TipRegion(rowRect, "KeepStocked_CurrentAmount".Translate(currentAmount));
        Rect checkboxRect = new Rect(rowRect.xMax - 26f, rowRect.y + 3f, 24f, 24f);
        // A thing row has only two states: on when it has a draft entry, off otherwise.
        DrawSelectionStatus(checkboxRect, selected ? CategorySelectionState.All : CategorySelectionState.None);
        if (Widgets.ButtonInvisible(checkboxRect))
        {
            if (selected)
            {
                RemoveDraftEntry(thingDef);
                // Clearing the locals keeps this frame from drawing a count field for the entry
                // just removed.
                draftEntry = null;
                selected = false;
            }
            else
            {
                draftEntry = EnsureDraftEntry(thingDef);
                selected = true;
            }
        }

        if (selected && draftEntry != null)
        {
            Rect countRect = new Rect(checkboxRect.x - 74f, rowRect.y + 2f, 68f, 26f);
            // The numeric field clamps the value to 0..99999. A new entry has no buffer yet, so
            // the field starts from targetCount.
            int targetCount = draftEntry.targetCount;
            countBuffers.TryGetValue(draftEntry, out string buffer);
            Widgets.TextFieldNumeric(countRect, ref targetCount, ref buffer, 0f, 99999f);
            draftEntry.targetCount = targetCount;
            countBuffers[draftEntry] = buffer;
        }

        curY += RowHeight;
        visibleRowIndex++;
    }

    private void DrawSelectionStatus(Rect rect, CategorySelectionState state)
    {
        // Partial is drawn as a plain texture. Clicks on every state are handled by the caller's
        // invisible button.
        if (state == CategorySelectionState.Partial)
        {
            GUI.DrawTexture(rect, Widgets.CheckboxPartialTex, ScaleMode.ScaleToFit);
            return;
        }

        bool checkOn = state == CategorySelectionState.All;
        // The toggled local is discarded; only the caller's invisible button changes the
        // selection.
        Widgets.Checkbox(rect.position, ref checkOn, 24f, disabled: false);
    }

    private void DrawFooter(Rect rect)
    {
        Rect closeRect = new Rect(rect.x, rect.y, 110f, rect.height);
        if (Widgets.ButtonText(closeRect, "Close".Translate()))
        {
            Close();
        }

        Rect applyRect = new Rect(rect.xMax - 110f, rect.y, 110f, rect.height);
        // GUI.enabled is saved and restored so greying out Apply does not disable controls drawn
        // after it.
        bool guiEnabled = GUI.enabled;
        GUI.enabled = HasPendingChanges();
        if (Widgets.ButtonText(applyRect, "KeepStocked_Apply".Translate()))
        {
            ApplyDraft();
        }

        GUI.enabled = guiEnabled;
    }

    private void ApplyDraft()
    {
        // Format: "defName|count" items joined by ";" and sorted by defName, e.g. Steel 75 and
        // Wood 10 give "Steel|75;Wood|10".
        string serializedDraftEntries = GetSerializedDraftEntries();
        KeepStockedActions.ApplySettings(target, draftEnabled, serializedDraftEntries);
    }

    /// <summary>
    /// Replaces the draft with the saved state, discarding unapplied edits and skipping null
    /// entries or entries without a def.
    /// </summary>
    private void ReloadDraftFromData()
    {
        draftEnabled = data.enabled;
        draftEntries.Clear();
        countBuffers.Clear();
        for (int i = 0; i < data.entries.Count; i++)
        {
            KeepStockedEntry keepStockedEntry = data.entries[i];
            if (keepStockedEntry?.thingDef != null)
            {
                draftEntries.Add(new DraftEntry
                {
                    thingDef = keepStockedEntry.thingDef,
                    targetCount = keepStockedEntry.targetCount
                });
            }
        }
    }

    private HashSet<ThingDef> GetAllowedDefs()
    {
        // A def is offered only if the filter allows it, it can be stored without minifying, and
        // the storage settings accept it.
        return (from def in target.GetStoreSettings().filter.AllowedThingDefs
                where def != null && def.EverStorable(willMinifyIfPossible: false) && target.GetStoreSettings().AllowedToAccept(def)
                select def).ToHashSet();
    }

    private List<ThingCategoryDef> GetRootCategories(HashSet<ThingDef> allowedDefs)
    {
        // The tree's top level is the children of the filter's display root. With no root, both
        // lists are empty and the "no available items" label is shown.
        ThingCategoryDef catDef = target.GetStoreSettings().filter.DisplayRootCategory?.catDef;
        if (catDef == null)
        {
            return new List<ThingCategoryDef>();
        }

        return (from child in catDef.childCategories
                where CategoryHasAllowedContent(child, allowedDefs)
                orderby child.label
                select child).ToList();
    }

    private List<ThingDef> GetRootThings(HashSet<ThingDef> allowedDefs)
    {
        ThingCategoryDef catDef = target.GetStoreSettings().filter.DisplayRootCategory?.catDef;
        if (catDef == null)
        {
            return new List<ThingDef>();
        }

        // Things sitting directly in the display root are listed after the root categories.
        return (from def in catDef.SortedChildThingDefs
                where allowedDefs.Contains(def)
                where ThingMatchesSearch(def)
                select def).ToList();
    }

    /// <summary>
    /// Mirrors DrawTree's order: root categories first, then root things.
    /// </summary>
    private float CalculateViewHeight(List<ThingCategoryDef> rootCategories, List<ThingDef> rootThings, HashSet<ThingDef> allowedDefs)
    {
        float height = 0f;
        for (int i = 0; i < rootCategories.Count; i++)
        {
            height += MeasureCategoryHeight(rootCategories[i], allowedDefs);
        }

        // Root things are already filtered by search in GetRootThings, so each one is a single
        // row.
        for (int j = 0; j < rootThings.Count; j++)
        {
            height += RowHeight;
        }

        // Adds 8px of padding below the last row.
        return height + 8f;
    }

    private float MeasureCategoryHeight(ThingCategoryDef category, HashSet<ThingDef> allowedDefs)
    {
        if (!CategoryMatchesSearch(category, allowedDefs))
        {
            return 0f;
        }

        float height = RowHeight;
        bool showChildren = !searchText.NullOrEmpty() || IsExpanded(category);
        if (!showChildren)
        {
            return height;
        }

        List<ThingCategoryDef> childCategories = (from child in category.childCategories
                                                  where CategoryHasAllowedContent(child, allowedDefs)
                                                  orderby child.label
                                                  select child).ToList();
        for (int i = 0; i < childCategories.Count; i++)
        {
            height += MeasureCategoryHeight(childCategories[i], allowedDefs);
        }

        // Example: an expanded category with two collapsed visible subcategories and three
        // matching things measures 30 + 2×30 + 3×30 = 180.
        return height + category.SortedChildThingDefs.Where(allowedDefs.Contains).Count(ThingMatchesSearch) * RowHeight;
    }

    private bool CategoryHasAllowedContent(ThingCategoryDef category, HashSet<ThingDef> allowedDefs)
    {
        // A category is listed only if some descendant thing is allowed.
        return category.DescendantThingDefs.Any(allowedDefs.Contains);
    }

    /// <summary>
    /// A category matches on its own label or through any allowed descendant thing that matches. A
    /// category matched only by its label can therefore show with none of its things under it.
    /// </summary>
    private bool CategoryMatchesSearch(ThingCategoryDef category, HashSet<ThingDef> allowedDefs)
    {
        if (searchText.NullOrEmpty())
        {
            return true;
        }

        // The search is trimmed and case-insensitive. Whitespace-only text trims to "", which
        // every label contains, yet it still counts as a search and forces categories open.
        string value = searchText.Trim().ToLowerInvariant();
        if (category.label != null && category.label.ToLowerInvariant().Contains(value))
        {
            return true;
        }

        return category.DescendantThingDefs.Any(def => allowedDefs.Contains(def) && ThingMatchesSearch(def));
    }

    private bool ThingMatchesSearch(ThingDef thingDef)
    {
        if (searchText.NullOrEmpty())
        {
            return true;
        }

        string value = searchText.Trim().ToLowerInvariant();
        if (thingDef.label != null)
        {
            return thingDef.label.ToLowerInvariant().Contains(value);
        }

        return false;
    }

    private bool IsExpanded(ThingCategoryDef category)
    {
        if (expandedCategories.TryGetValue(category, out var value))
        {
            return value;
        }

        return false;
    }

    /// <summary>
    /// Compares allowed descendants with those in the draft. Example: 4 allowed and 2 drafted gives
    /// Partial. With no allowed descendants the drafted count is 0, so the result is None.
    /// </summary>
    private CategorySelectionState GetCategorySelectionState(ThingCategoryDef category, HashSet<ThingDef> allowedDefs)
    {
        int allowedCount = 0;
        int draftedCount = 0;
        foreach (ThingDef descendantThingDef in category.DescendantThingDefs)
        {
            if (!allowedDefs.Contains(descendantThingDef))
            {
                continue;
            }

            allowedCount++;
            if (GetDraftEntry(descendantThingDef) != null)
            {
                draftedCount++;
            }
        }

        if (draftedCount <= 0)
        {
            return CategorySelectionState.None;
        }

        if (draftedCount >= allowedCount)
        {
            return CategorySelectionState.All;
        }

        return CategorySelectionState.Partial;
    }

    private void SetCategorySelected(ThingCategoryDef category, HashSet<ThingDef> allowedDefs, bool selected)
    {
        foreach (ThingDef descendantThingDef in category.DescendantThingDefs)
        {
            if (allowedDefs.Contains(descendantThingDef))
            {
                if (selected)
                {
                    EnsureDraftEntry(descendantThingDef);
                }
                else
                {
                    RemoveDraftEntry(descendantThingDef);
                }
            }
        }
    }

    /// <summary>
    /// Linear search by def reference that returns the first match; called for every visible row
    /// each frame.
    /// </summary>
    private DraftEntry GetDraftEntry(ThingDef thingDef)
    {
        for (int i = 0; i < draftEntries.Count; i++)
        {
            if (draftEntries[i].thingDef == thingDef)
            {
                return draftEntries[i];
            }
        }

        return null;
    }

    private DraftEntry EnsureDraftEntry(ThingDef thingDef)
    {
        DraftEntry draftEntry = GetDraftEntry(thingDef);
        if (draftEntry != null)
        {
            return draftEntry;
        }

        // New entries start with a target count of 75.
        DraftEntry newEntry = new DraftEntry
        {
            thingDef = thingDef,
            targetCount = 75
        };
        draftEntries.Add(newEntry);
        return newEntry;
    }

    private void RemoveDraftEntry(ThingDef thingDef)
    {
        // Loops backwards so RemoveAt does not skip items; every entry for the def is removed,
        // along with its buffer.
        for (int i = draftEntries.Count - 1; i >= 0; i--)
        {
            if (draftEntries[i].thingDef == thingDef)
            {
                countBuffers.Remove(draftEntries[i]);
                draftEntries.RemoveAt(i);
            }
        }
    }

    private bool HasPendingChanges()
    {
        // Both sides are compared as sorted strings, so entries in a different order do not count
        // as a change.
        return draftEnabled != data.enabled || GetSerializedDraftEntries() != GetSerializedSavedEntries();
    }

    private string GetSerializedDraftEntries()
    {
        return string.Join(";", from entry in draftEntries
                               where entry?.thingDef != null
                               orderby entry.thingDef.defName
                               select entry.thingDef.defName + "|" + entry.targetCount);
    }

    private string GetSerializedSavedEntries()
    {
        // Uses the same format as GetSerializedDraftEntries so the two strings compare exactly.
        return string.Join(";", from entry in data.entries
                               where entry?.thingDef != null
                               orderby entry.thingDef.defName
                               select entry.thingDef.defName + "|" + entry.targetCount);
    }

    private void DrawRowBackground(Rect rowRect)
    {
        // Shades odd-numbered visible rows to give alternating stripes.
        if (visibleRowIndex % 2 == 1)
        {
            Widgets.DrawAltRect(rowRect);
        }
    }

    private static void DrawThingIcon(Rect rect, ThingDef thingDef)
    {
        // A def with no UI icon leaves the icon slot empty.
        if (thingDef == null || thingDef.uiIcon == null)
        {
            return;
        }

        // GUI.color is restored after the tinted draw so later widgets keep their colour.
        Color color = GUI.color;
        GUI.color = thingDef.uiIconColor;
        GUI.DrawTexture(rect, thingDef.uiIcon, ScaleMode.ScaleToFit);
        GUI.color = color;
    }

    private static void DrawExpanderIcon(Rect rect, bool expanded)
    {
        Texture2D texture = expanded ? TexButton.Collapse : TexButton.Reveal;
        if (texture != null)
        {
            Color color = GUI.color;
            GUI.color = Color.white;
            GUI.DrawTexture(rect.ContractedBy(1f), texture, ScaleMode.ScaleToFit);
            GUI.color = color;
        }
    }

    private enum CategorySelectionState
    {
        None,
        Partial,
        All
    }

    /// <summary>
    /// A reference type, so countBuffers keys it by identity rather than by its values.
    /// </summary>
    private sealed class DraftEntry
    {
        public ThingDef thingDef;

        public int targetCount;
    }
}
