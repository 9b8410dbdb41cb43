/*
 * Four button states with explicit values zero to three; None is the default.
 */
namespace TelbeTra
{
	public enum ButtonState
	{
		None = 0,
		Inactive = 1,
		Active = 2,
		Focus =3
	}
}
