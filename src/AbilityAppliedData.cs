/*
 * Read-only record of an ability's effect on a player: target player, attribute, action,
 * permanence and quantity. The constructor passes the received data to SetData.
 */
using UnityEngine;

public class AbilityAppliedData : ServerObject {

    protected int playerID;
    protected string attributeAffected;
    protected string attributeAction;
    protected bool isPermanent;
    protected int quantity;

    public int TargetPlayerID { get { return playerID; } }
    public string AttributeAffected { get { return attributeAffected; } }
    public string AttributeAction { get { return attributeAction; } }
    public bool IsPermanent { get { return isPermanent; } }
    public int Quantity { get { return quantity; } }

    public AbilityAppliedData(Data data) {
		SetData (data);
	}

}
