/*
 * Empty base class that track trigger events derive from.
 */
namespace Event
{
    public class DEEvent {}
}
