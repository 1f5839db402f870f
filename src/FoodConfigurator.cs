using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The food group chosen outside (static: its name, which is also its label in the food clip, and
/// its piece ids, which are that clip's frames) and, on the speech bubble, one order of it shown
/// piece by piece on the layer clips, bottom first.
/// </summary>
public class FoodConfigurator : MonoBehaviour {

	// Per subset: group label and its frame range in the food clip.
	private static readonly string[] groupNames = { "burger", "kage", "is" };
	private static readonly int[] groupFirstFrame = { 0, 7, 36 };
	private static readonly int[] groupLastFrame = { 6, 35, 57 };
	// Dead-end pieces, as positions in allPieces; they end an order, so only its top layer may be one.
	private static readonly int[][] groupDeadEnds = { new int[0], new int[] { 23, 28 }, new int[] { 9, 21 } };

	public static string curGroupName = groupNames[0];
	public static int minFrame = groupFirstFrame[0];
	public static int[] allPieces = Pieces(0);
	private static int[] deadEnds = groupDeadEnds[0];

	public static void SetFoodSubset(int subset){
		curGroupName = groupNames[subset];
		minFrame = groupFirstFrame[subset];
		allPieces = Pieces(subset);
		deadEnds = groupDeadEnds[subset];
	}

	private static int[] Pieces(int subset){
		int[] ids = new int[groupLastFrame[subset] - groupFirstFrame[subset] + 1];
		for(int i = 0; i < ids.Length; i++)
			ids[i] = groupFirstFrame[subset] + i;
		return ids;
	}

	public FlashMovieClip[] layers;
	private int[] order;

	public int layerCount {
		get { return layers.Length; }
	}

	public void GenerateRandomFood(){
		order = new int[layerCount];
		for(int i = 0; i < layerCount; i++){
			int piece;
			do
				piece = Random.Range(0, allPieces.Length);
			while(i < layerCount - 1 && System.Array.IndexOf(deadEnds, piece) >= 0);
			order[i] = allPieces[piece];
			layers[i].gotoAndStop(order[i]);
		}
	}

	public bool IsFoodTheSame(List<FlashMovieClip> built){
		if(built.Count != order.Length)
			return false;
		for(int i = 0; i < order.Length; i++){
			if((int)built[i].curFrame != order[i])
				return false;
		}
		return true;
	}
}
