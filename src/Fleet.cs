/*
 * Holds one fleet's record as plain public fields: identity, gold and pearl balances, roster
 * strings, name and tag change dates, and a member count that nothing here keeps in step with
 * Members.
 */
using UnityEngine;

public class Fleet
{
    public int       Id;
    public string    Name;
    public string    Tag;
    public string    Description;
    public long      Gold;
    public long      Pearl;
    public string    Leader;
    public string    CoLeaders;
    public string    Members;
    public string    AppliedMembers;
    public System.DateTime NameChangeDate;
    public System.DateTime TagChangeDate;
    public string    DonationHistory;
    public string    FriendlyFleets;
    public int       TotalMemberCount;
}
