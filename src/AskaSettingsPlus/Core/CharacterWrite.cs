namespace AskaSettingsPlus.Core
{
    // The value a changed setting writes into a character's attribute; null when the row needs no
    // write. Pure rules, no Unity.
    internal static class CharacterWrite
    {
        // An affinity's presented value is its attribute value, so it is written as it is.
        internal static float? ForAffinity(float presented, float baseValue)
        {
            return presented == baseValue ? null : presented;
        }

        // A proficiency's presented value is a bonus on top of what the character earned, so only its
        // change moves the attribute.
        internal static float? ForProficiency(float presentedBefore, float presentedNow, float baseValue)
        {
            return presentedNow == presentedBefore ? null : baseValue + (presentedNow - presentedBefore);
        }
    }
}
