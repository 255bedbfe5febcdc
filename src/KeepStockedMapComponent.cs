/*
 * Per-map record list using the same save key as the game component; the game component empties it
 * through DrainRequests after loading and keeps the records itself.
 */
using System.Collections.Generic;
using Verse;

namespace KeepStocked
{
    public sealed class KeepStockedMapComponent : MapComponent
    {
        private List<KeepStockedData> requests = new List<KeepStockedData>();

        public KeepStockedMapComponent(Map map) : base(map)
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

                RemoveStructurallyInvalidRequests();
            }
        }

        /// <summary>
        /// Hands over the whole list and leaves an empty one, so a second drain returns nothing and
        /// the next save writes an empty list.
        /// </summary>
        public List<KeepStockedData> DrainRequests()
        {
            List<KeepStockedData> drained = requests;
            requests = new List<KeepStockedData>();
            return drained ?? new List<KeepStockedData>();
        }

        private void RemoveStructurallyInvalidRequests()
        {
            requests.RemoveAll(request => request == null || string.IsNullOrEmpty(request.targetLoadId));
        }
    }
}
