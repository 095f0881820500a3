namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// What a LinkBetweenItems joins; the arrows panel draws and edits links by this.
    /// </summary>
    public enum LinkType
    {
        BetweenItems,                       // source/filter/parser/action into a parser or action
        BetweenFilters,                     // a source into one of its filters
        BetweenNormalFields,                // a field taking its text from another field
        BetweenDefaultFieldAndNormalField,  // a field taking its text from an email part
        UnusedLinkPointIncomingArrow,       // a parser or action that takes input from nothing
        UnusedLinkPointOutgoingArrow        // an item whose output nothing uses
    }
}
