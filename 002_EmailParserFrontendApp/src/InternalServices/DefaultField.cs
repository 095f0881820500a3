namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Used to store settings of default fields on Form Tab (Such as clean_up, default value, Fail on missing, Case sensitive etc)
    /// </summary>
    public class DefaultField  
    {
        /// <summary>
        /// No initializer, so an unset owner reads as 0, not the -1 used in LinkBetweenItems.
        /// </summary>
        public int belongs_to_parser_id; //the ep_item_id/id of EP (not Filter set) that this def field belongs-to

        //name (Date_Sent, are_attachments_inline, Formatted_Body etc)
        public string name { get; set; }
    }
}
