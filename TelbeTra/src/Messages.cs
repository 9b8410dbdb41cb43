namespace TelbeTra
{
  /* Local message */
  public class EventChangedMessage
  {
    /// <summary>
    /// Only one of these three is expected to be set per message.
    /// </summary>
    public Model.EventModel CreatedEvent { get; set; }

    public Model.EventModel UpdatedEvent { get; set; }

    public Model.EventModel DeletedEvent { get; set; }
  }

  /* Local message */
  public class MenuChangeMessage
  {
    public MenuType Menu { get; set; }
  }

  // Use this for simple message
  public class Message
  {
  }

  // Use this to message login information
  public class LoginMessage
  {
    public string ActivationKey { get; set; }
  }

  public class LogoutMessage
  {

  }

  // Use this to message for Change View request
  public class ChangeViewMessage
  {
    public NameView View { get; set; }

    public object ViewData { get; set; }

    /// <summary>
    /// Set by the sender of a view change.
    /// </summary>
    public bool ClearStack { get; set; }

    public bool SingleInstance { get; set; }
  }
}
