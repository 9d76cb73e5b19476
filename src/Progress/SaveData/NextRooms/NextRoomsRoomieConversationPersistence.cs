/*
 * Serializable set of available conversation ids. Adding and removing go straight to the HashSet,
 * so adding an id already present or removing one that is absent leaves the set as it was.
 */
using System;
using System.Collections.Generic;

namespace Progress.SaveData.NextRooms
{
    [Serializable]
    public class NextRoomsRoomieConversationPersistence
    {
        public HashSet<string> availableConversations;
        
        public NextRoomsRoomieConversationPersistence()
        {
            availableConversations = new HashSet<string>();
        }
        
        /// <summary>
        /// Keeps the caller's set object rather than copying it, so later changes made through
        /// either reference show up in both.
        /// </summary>
        public NextRoomsRoomieConversationPersistence(HashSet<string> conversations)
        {
            availableConversations = conversations;
        }
        
        public void AddConversation(string conversationId)
        {
            availableConversations.Add(conversationId);
        }
        
        public void RemoveConversation(string conversationId)
        {
            availableConversations.Remove(conversationId);
        }
        
    }
}
