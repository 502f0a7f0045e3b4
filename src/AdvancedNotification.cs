/*
 * Holds an in-game notification: a TYPE chosen from a numeric type id, plus the text to show, both
 * read-only after construction.
 */
using UnityEngine;

public struct AdvancedNotification
{
    /// <summary>
    /// The trailing numbers are each member's enum value, not the id the constructor takes.
    /// </summary>
    public enum TYPE
    {
        IMMORTAL_BOT_AVAILABLE,  //0
        IMMORTAL_SLOT_AVAILABLE,  //1
        IMMORTAL_MISSION_AVAILABLE,  //2
        IMMORTAL_WON,  //3
        BOT_AVAILABLE,  //4
        LIVE_AVAILABLE,  //5
        NEW_BLOODS_AVAILABLE,  //6
        METEORA_AVAILABLE,  //7
        VERSUS_EVENT_AVAILABLE, //8
        COMMUNITY_EVENT_AVAILABLE  //9
    }

    TYPE type;

    public TYPE Type
    {
        get { return type; }
    }

    string valueDisplayed;

    public string ValueDisplayed
    {
        get { return valueDisplayed; }
    }

    public AdvancedNotification(int typeID, string displayedValue)
    {
        // Ids 1 to 10 do not follow enum order. For example, id 7 gives IMMORTAL_WON, whose enum
        // value is 3, and id 1 gives NEW_BLOODS_AVAILABLE, whose value is 6.
        switch (typeID)
        {
            case 1:
                type = TYPE.NEW_BLOODS_AVAILABLE;
                break;
            case 2:
                type = TYPE.VERSUS_EVENT_AVAILABLE;
                break;
            case 3:
                type = TYPE.COMMUNITY_EVENT_AVAILABLE;
                break;
            case 4:
                type = TYPE.BOT_AVAILABLE;
                break;
            case 5:
                type = TYPE.LIVE_AVAILABLE;
                break;
            case 6:
                type = TYPE.METEORA_AVAILABLE;
                break;
            case 7:
                type = TYPE.IMMORTAL_WON;
                break;
            case 8:
                type = TYPE.IMMORTAL_BOT_AVAILABLE;
                break;
            case 9:
                type = TYPE.IMMORTAL_SLOT_AVAILABLE;
                break;
            case 10:
                type = TYPE.IMMORTAL_MISSION_AVAILABLE;
                break;
            // Id 0, negative ids and ids above 10 all become NEW_BLOODS_AVAILABLE, the same as id
            // 1.
            default:
                type = TYPE.NEW_BLOODS_AVAILABLE;
                break;

        }

        valueDisplayed = displayedValue;
    }
}
