/*
 * The structured rule data of an ability, filled from the "abilityData" object of the server data
 * into the AbilitiesConfig vocabulary; null or an empty object leaves every rule at none/any.
 */
public class AbilityData : ServerObject
{
    protected AbilitiesConfig.ATTRIBUTE_ACTION attributeAction;
    protected AbilitiesConfig.ATTRIBUTE_AFFECTED attributeAffected;
    protected AbilitiesConfig.SITE_AFFECTED siteAffected;
    protected AbilitiesConfig.CURRENT_ROUND_REQUIREMENT currentRoundRequirement;
    protected AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT previousRoundRequirement;
    protected AbilitiesConfig.POSITION_REQUIREMENT positionRequirement;
    protected AbilitiesConfig.INDEX_REQUIREMENT indexRequirement;
    protected AbilitiesConfig.SPECIAL_ACTION specialAction;
    protected int quantity;

    public AbilityData(Data data)
    {
        SetData(data);
    }
}
