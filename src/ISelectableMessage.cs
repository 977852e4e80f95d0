// Marks a component that receives Selectable's messages (Action1 and the like, called by name).
public interface ISelectableMessage
{
}
