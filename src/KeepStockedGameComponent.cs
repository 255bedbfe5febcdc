/*
 * Game-wide store of KeepStockedData records, one per storage load ID, saved with the game rather
 * than per map. Lookups match by load ID string, and records are removed only by RemoveForTarget
 * or by the post-load cleanup of null or ID-less records. On load and on init it moves records out
 * of any per-map components into this list, keeping the existing record when both hold the same
 * ID. HasActiveRequests and ActiveCells resolve each active record against one given map and skip
 * records whose storage isn't on it.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace KeepStocked
{
    public sealed class KeepStockedGameComponent : GameComponent
    {
        /// <summary>
        /// GetOrCreate and the migration both check for an existing ID before adding, so each
        /// targetLoadId appears at most once.
        /// </summary>
        private List<KeepStockedData> requests = new List<KeepStockedData>();

        public KeepStockedGameComponent(Game game)
        {
        }

        public override void ExposeData()
        {
            Scribe_Collections.Look(ref requests, "keepStockedRequests", LookMode.Deep);

            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (requests == null)
                {
                    requests = new List<KeepStockedData>();
                }

                // Drops null records and records without an ID, which no storage could match.
                RemoveStructurallyInvalidRequests();
            }
        }

        /// <summary>
        /// Both hooks run the migration; DrainRequests empties each map component, so a repeat run
        /// adds nothing.
        /// </summary>
        public override void LoadedGame()
        {
            MigrateLegacyMapComponents();
        }

        public override void FinalizeInit()
        {
            MigrateLegacyMapComponents();
        }

        /// <summary>
        /// Returns the record for the storage's load ID, or adds an empty enabled one so the caller
        /// can edit it at once.
        /// </summary>
        public KeepStockedData GetOrCreate(ISlotGroupParent target)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            KeepStockedData existing = requests.FirstOrDefault(request => request.targetLoadId == targetLoadId);
            if (existing != null)
            {
                return existing;
            }

            KeepStockedData request = new KeepStockedData { targetLoadId = targetLoadId };
            requests.Add(request);
            return request;
        }

        public bool TryGet(ISlotGroupParent target, out KeepStockedData data)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            data = requests.FirstOrDefault(request => request.targetLoadId == targetLoadId);
            return data != null;
        }

        /// <summary>
        /// Gives data only when a record exists and is Active; otherwise data is reset to null, so
        /// an inactive record is never handed out.
        /// </summary>
        public bool TryGetActive(ISlotGroupParent target, out KeepStockedData data)
        {
            if (TryGet(target, out data) && data.Active)
            {
                return true;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Returns true on the first active record whose storage resolves on this map. Each resolve
        /// scans the map's things or zones, so cost grows with records times map size.
        /// </summary>
        public bool HasActiveRequests(Map map)
        {
            for (int i = 0; i < requests.Count; i++)
            {
                KeepStockedData data = requests[i];
                if (data == null || !data.Active)
                {
                    continue;
                }

                if (KeepStockedTargetResolver.TryResolve(map, data.targetLoadId, out _))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Yields one cell per active storage on this map, its first slot cell, not every cell;
        /// storages with no cells yield nothing.
        /// </summary>
        public IEnumerable<IntVec3> ActiveCells(Map map)
        {
            foreach (KeepStockedData request in requests)
            {
                if (request == null || !request.Active)
                {
                    continue;
                }

                if (!KeepStockedTargetResolver.TryResolve(map, request.targetLoadId, out ISlotGroupParent target))
                {
                    continue;
                }

                List<IntVec3> cells = target.AllSlotCellsList();
                if (cells != null && cells.Count > 0)
                {
                    yield return cells[0];
                }
            }
        }

        public void RemoveForTarget(ISlotGroupParent target)
        {
            string targetLoadId = KeepStockedTargetResolver.GetLoadId(target);
            if (targetLoadId.NullOrEmpty())
            {
                return;
            }

            requests.RemoveAll(request => request?.targetLoadId == targetLoadId);
        }

        private void RemoveStructurallyInvalidRequests()
        {
            requests.RemoveAll(request => request == null || string.IsNullOrEmpty(request.targetLoadId));
        }

        /// <summary>
        /// A map record is added only if its ID isn't already present, so an existing game-level
        /// record wins over a map one for the same storage.
        /// </summary>
        private void MigrateLegacyMapComponents()
        {
            if (Current.Game == null || Current.Game.Maps == null)
            {
                return;
            }

            foreach (Map map in Current.Game.Maps)
            {
                KeepStockedMapComponent component = map.GetComponent<KeepStockedMapComponent>();
                if (component == null)
                {
                    continue;
                }

                foreach (KeepStockedData request in component.DrainRequests())
                {
                    if (request == null || string.IsNullOrEmpty(request.targetLoadId))
                    {
                        continue;
                    }

                    KeepStockedData existing = requests.FirstOrDefault(x => x.targetLoadId == request.targetLoadId);
                    if (existing == null)
                    {
                        requests.Add(request);
                    }
                }
            }

            RemoveStructurallyInvalidRequests();
        }
    }
}
