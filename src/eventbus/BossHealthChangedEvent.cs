/*
 * Event payload; Enemy fills Health with the remaining fraction.
 */
namespace aldetor.eventbus {
public class BossHealthChangedEvent {

	public double Health;

	public BossHealthChangedEvent() {
	}
}

}
