// Stand-in for the CAOPROVLib type library: the controller's COM event interface, which the
// controller only names in its ComSourceInterfaces attribute.
namespace CAOPROVLib
{
    /// <summary>
    /// The event interface of a CAO provider's controller.
    /// </summary>
    public interface _ICaoProvControllerEvents
    {
    }
}
