/*
 * Unit in which a tech tree value is expressed: percent, seconds, minutes or count.
 */
namespace aldetor.config
{
	public enum TechtreeValueType
	{
		Percent = 0,
		Seconds = 1,
		Minutes = 2,
		Count = 3
	}
}
