public static class MakeFoodScene {
	public static void Register(){
	}
}
