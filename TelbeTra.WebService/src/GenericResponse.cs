/*
 * Empty model used by the untyped verb helpers; any fields in the body are dropped.
 */
namespace TelbeTra.WebService
{
    public class GenericResponse 
    {
    }
}
