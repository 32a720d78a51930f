using UnityEngine;
 
//Example script to manage the events when a room enters in transition or it finished
public class RoomsEventsExample : MonoBehaviour
{
    /// <summary>
    /// Log-only handlers; arguments are the current room first, then the previous room.
    /// </summary>
    public void StartedRoomTransition(int currentRoom, int previousRoom)
    {
        Debug.Log(string.Format("Started Room Transition - Current Room:{0} - Previous Room:{1}", currentRoom.ToString(), previousRoom.ToString()));
    }
 
    public void FinishedRoomTransition(int currentRoom, int previousRoom)
    {
        Debug.Log(string.Format("Finished Room Transition - Current Room:{0} - Previous Room:{1}", currentRoom.ToString(), previousRoom.ToString()));
    }
}
