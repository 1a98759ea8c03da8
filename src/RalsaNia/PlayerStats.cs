namespace RalsaNia {
	public class PlayerStats {
	}
}
