/*
 * Event payload with a boss fight's outcome and a repair-kit count.
 */
namespace aldetor.eventbus {
public class BossFightResultEvent {
	public bool Won;
	public int RepairKitCount;
	public BossFightResultEvent() {
	}
}


}
