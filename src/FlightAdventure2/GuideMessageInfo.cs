using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace FlightAdventure2
{
    /// <summary>
    /// A guide message to be shown to a player.
    /// </summary>
    public class GuideMessageInfo
    {
        public PlayerIndex playerIndex;
        public string title;
        public string message;
        public MessageBoxIcon type;
        
        /// <summary>
        /// Guid message with title, description (type is a messageboxIcon type, displayed as icon)
        /// </summary>
        
        public GuideMessageInfo(PlayerIndex index, string messageTitle, string messageText, MessageBoxIcon messageType)
        {
            playerIndex = index;
            title = messageTitle;
            message = messageText;
            type = messageType;
        }
    }
}
