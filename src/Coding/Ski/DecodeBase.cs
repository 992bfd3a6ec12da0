using System;

namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// Common view of one decoded ticket layer, so callers need not know which format it holds.
    /// </summary>
    public abstract class DecodeBase
    {
        private RFLayer _layer;
        private Coding _coding;

        /// <summary>
        /// ticket status enum
        /// </summary>
        public abstract DecodeStatus Status { get; }
        /// <summary>
        /// depot status flag (poss. also in use ticket)
        /// </summary>
        public abstract bool IsDepot { get; }
        /// <summary>
        /// expiration date of the ticket/code
        /// </summary>
        public abstract DateTime ExpirationDate { get; }
        /// <summary>
        /// true if ticket has been used once
        /// </summary>
        public abstract bool IsAlreadyUsed { get; }
        /// <summary>
        /// date of last validator use
        /// </summary>
        public abstract DateTime LastUseDate { get; }
        /// <summary>
        /// true if ticket was already used today
        /// </summary>
        public abstract bool WasUsedToday { get; }
        /// <summary>
        /// true if checksum fix data block OK
        /// </summary>
        public abstract bool IsChecksumFixOK { get; }
        /// <summary>
        /// true if checksum var data block OK
        /// </summary>
        public abstract bool IsChecksumVarOK { get; }

        protected DecodeBase(Coding coding, RFLayer layer)
        {
            _coding = coding;
            _layer = layer;
        }

        public RFLayer Layer { get { return _layer; } }
        public Coding Coding { get { return _coding; } }

        public static DecodeBase Decode(RFLayer layer, IKeyFinder keyFinder)
        {
            // Application 32 layers use the OCC format and need the key finder; every other
            // application number is decoded as a ski layer.
            if (layer.ApplicationNumber == (int)SD_APPLICATION_ID.OnCardCompatibility)
            {
                return new DecodeOcc(layer, keyFinder);
            }
            else 
            {
                return new DecodeSki(layer);
            }
        }

        /// <summary>
        /// True if expired planned and actual ticket level can be deleted (ex: decode false)
        /// </summary>
        public abstract bool IsExpiredLevelThatCanBeDeleted(DateTime daterefExpiration);
    }
}
