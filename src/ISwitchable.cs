// A prop with an on/off state that is saved with the room.
public interface ISwitchable
{
    bool Switched { get; set; }
}
