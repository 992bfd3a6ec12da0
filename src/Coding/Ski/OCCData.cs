/*
 * Holds OCC ticket data as plain public fields with no logic of its own. The fields are grouped
 * into validity settings, sale and user details, and usage state such as first entry and remaining
 * duration.
 */
using System;

namespace SolnoVex.Coding.Ski
{
    /// <summary>
    /// Marks the class for .NET serialization, which covers every field since none is marked
    /// NonSerialized.
    /// </summary>
    [Serializable]
    public class OCCData
    {
        public int IssuerRegion;
        public int UsageDomain;
        public int SubDomain;
        public int Workstation;
        public DateTime StartDate;
        public DateTime ExpiryDate;
        public System.TimeSpan StartTime;
        public OccStartMode StartMode;
        public int Duration;
        public OccTicketType TicketType;
        public OccUnit Unit;
        public uint SerialNumberEx2;
        public int Restrictions;


        public int TicketId;
        public decimal Price;
        public int UserIdRegion;
        public int UserIdWorkstation;
        public int UserId;
        public int UserType;
        public int TargetRegion;
        public DateTime DateTimeIssued;
        public string CurrencyCode;

        public bool Initialized;
        public OccTicketState TicketState;
        public DateTime FirstEntry;
        public int CurrentDay;
        public int RemainingDuration;
    }
}
