using EmailParserFrontendApp.ApiClient.Model;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Used to stored the connections between any two EP items - Fields or Filters
    /// </summary>
    public class LinkBetweenItems 
    {
        public LinkType          link_type; //you can tell what's connected to what based on this + the _id's

        /// <summary>
        /// -1 marks an unset id or group, and GoesAcrossGroups treats any negative group as no
        /// group.
        /// </summary>
        public int               origin_id               = -1; 
        public int               origin_item_group       = -1;

        //if origin is default field
        public DefaultField      origin_default_field;

        public int               destination_id          = -1;
        public int               destination_item_group  = -1;

        //---------- Funcs ------------

        public bool StartsOrEndsOnThisGroup(int group)
        {
            //if is any of one: origin/destination group
            return this.origin_item_group == group || this.destination_item_group == group;
        }

        /// <summary>
        /// True only for link types outside the five listed and only when the groups differ. One
        /// grouped side still counts as a cross: origin 3 with destination -1 gives true, while
        /// both -1 gives false.
        /// </summary>
        public bool GoesAcrossGroups()
        {
            //if any of these..  not a cross
            if( this.link_type == LinkType.BetweenFilters || 
                this.link_type == LinkType.BetweenNormalFields || 
                this.link_type == LinkType.BetweenDefaultFieldAndNormalField ||
                this.link_type == LinkType.UnusedLinkPointIncomingArrow ||
                this.link_type == LinkType.UnusedLinkPointOutgoingArrow)
                return false;

            //neither has a group = no cross
            if (this.origin_item_group < 0 && this.destination_item_group < 0)
                return false;

            //if both groups are same   -> true : false
            return this.origin_item_group == this.destination_item_group ? false : true;
        }

        //To Not-Draw ones that are Unused and to identify any unused in the RenameableCanvasBinding
        public bool IsOfUnusedLinkPoints()
        {
            if( this.link_type == LinkType.UnusedLinkPointIncomingArrow ||
                this.link_type == LinkType.UnusedLinkPointOutgoingArrow )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Default-field links count as between fields here, yet GoesAcrossGroups never reports
        /// them as crossing.
        /// </summary>
        public bool IsBetweenFields()    
        {
            if( this.link_type == LinkType.BetweenDefaultFieldAndNormalField ||
                this.link_type == LinkType.BetweenNormalFields )
            {
                return true;
            }
            return false;
        }
    }
}
