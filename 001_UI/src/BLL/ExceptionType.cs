/*
 * Reasons carried by BllException; ADInfoManager throws the two AdInfo values.
 */
namespace BLL
{
	public enum ExceptionType
	{
		UserNotFound = 0,
		UserAlreadyExist = 1,
		AdInfoNotFound = 2,
		AdInfoAlreadyExist = 3,
	}
}
