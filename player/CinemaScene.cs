public static class CinemaScene {
	public static void Register(){
	}
}
