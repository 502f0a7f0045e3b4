/*
 * The result of opening Kate's box: whether it was the golden box of a full stamp card.
 */
public class ContractClaim : ServerObject
{
    public bool IsGold;

    public ContractClaim(Data data)
    {
        SetData(data);
    }
}
