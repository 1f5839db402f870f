using UnityEngine;

/// <summary>
/// A single atlas sprite, drawn by its mother manager or, inside a movieclip, by that clip.
/// </summary>
public class FlashSprite : FlashDisplayObject {

	public FlashAnimationManager mother;
	public FlashMovieClip parentMC;
	public TPSpriteManager.TPSprite sprite;
	public string spriteInfoName;
	public int spritesAllocated;
	public Color32 tint = new Color32(255, 255, 255, 255);

	int originalDepth;

	void OnEnable()
	{
		if (mother)
			mother.registerSprite(this);
	}

	public Color32 GetTint()
	{
		return tint;
	}

	public override FlashAnimationManager GetMother()
	{
		return mother;
	}

	public void putOnTop()
	{
		originalDepth = mother.getSpriteDepth(this);
		mother.putSpriteToTop(this);
	}

	public void restoreOriginalDepth()
	{
		mother.sprites.Remove(this);
		mother.sprites.Insert(originalDepth, this);
	}
}
