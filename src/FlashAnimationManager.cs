/*
 * Loads Flash-exported animation data, from a binary asset or from XML, into named sequences of
 * frames, where each frame holds an ordered list of sprites, subsequence references and reference
 * points, and rebuilds meshes from that data on every Update. Movieclip and sprite components
 * under the manager, or registered with it, are bound to sequences by name. refreshMeshes sets a
 * sequence's frame, asks it to queue its sprites into the inherited sprite queue, and calls
 * refreshMesh to turn that queue into either one shared mesh on the manager's object or a mesh on
 * an object that builds its own. A sequence queues nested subsequences recursively, combining 2D
 * transform matrices, tints and alpha down the tree, and also pulls in scene children that ask to
 * be drawn inside a parent clip. Sequence objects and the sprite queue are shared state, so frame
 * and flags are set right before each queue call and the queue is cleared before each mesh build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Runs in the editor as well as in play mode, so the mesh preview and the data reload in OnEnable
/// also happen while editing.
/// </summary>
[ExecuteInEditMode]
public class FlashAnimationManager : TPSpriteManager
{
    /// <summary>
    /// Library version string; it is unrelated to the integer format version read from the
    /// compressed asset.
    /// </summary>
    public static String version = "0.59";

    /// <summary>
    /// XML animation export; it is read only when animationcomp is not set.
    /// </summary>
    public TextAsset animationxml;
    /// <summary>
    /// Binary animation export; when it is set, refreshAnimationData reads it instead of the XML.
    /// </summary>
    public TextAsset animationcomp;

    public string baseName;

    /// <summary>
    /// Parsed sequences, looked up linearly by name in getSequence; a reload replaces the whole
    /// list, which invalidates every clip's cached sequence.
    /// </summary>
    public List<FlashAnimationSequence> sequences = new List<FlashAnimationSequence>();

    /// <summary>
    /// Clips managed by this manager; their list order is the order in which refreshMeshes queues
    /// them, which the putMovieclipTo methods change.
    /// </summary>
    public List<FlashMovieClip> movieClips = new List<FlashMovieClip>();

    /// <summary>
    /// Free-standing sprites managed by this manager, queued in list order after the movieclips;
    /// sprites that have a parentMC are never added here.
    /// </summary>
    public List<FlashSprite> sprites = new List<FlashSprite>();

    /// <summary>
    /// Selects the key that getSortedScenetreeList uses to order sibling movieclips.
    /// </summary>
    public enum eDepthSortMode
    {
        byDepthValue, // using depth value
        byLocalZ, // using localZ
    }
    public eDepthSortMode depthSortMode = eDepthSortMode.byDepthValue;

    /// <summary>
    /// Set on the first refreshAnimationData call, so that in play mode the data is parsed once per
    /// instance while the editor reparses on every call.
    /// </summary>
    private bool animationDataLoaded = false;


    // Testing stuff
    public bool mysticTimeTesting = false;
    /// <summary>
    /// Counts the TPSprites created lazily in queueSpriteForManager during one frame; Update resets
    /// it.
    /// </summary>
    public int dbgNewSpriteCreates = 0;


    /// <summary>
    /// In play mode, drops any mesh that a child clip kept from edit mode and zeroes its allocation
    /// count, so the first refreshMeshes builds each mesh from nothing.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = 120;

        if (Application.isPlaying)
        {
            FlashMovieClip[] fms = GetComponentsInChildren<FlashMovieClip>();
            foreach (FlashMovieClip fmc in fms)
            {
                if (fmc.GetComponent<MeshFilter>() != null)
                {
                    fmc.GetComponent<MeshFilter>().mesh = null;
                }

                fmc.spritesAllocated = 0;
            }

            bool hirezEnabled = true;
            float hirezScreenSizeFactor = 10;
            // Only when hirez is enabled does the block below try to swap the atlas texture for a
            // high-resolution one.
            if (hirezScreenSizeFactor < 5) { hirezEnabled = false; }


            if (hirezEnabled && GetComponent<Renderer>() != null && GetComponent<Renderer>().material != null && GetComponent<Renderer>().material.mainTexture != null)
            {
                string hirezTexName = GetComponent<Renderer>().material.mainTexture.name;
                // Replaces the last seven characters of the current texture name with
                // "texture_hirez" to form a Resources path, so the texture name must be at least
                // seven characters long or Substring throws.
                hirezTexName = hirezTexName.Substring(0, hirezTexName.Length - 7) + "texture_hirez";
                Texture hirezTex = (Texture)Resources.Load(hirezTexName);
                if (hirezTex != null)
                {
                    // The texture is set on a fresh copy of the material, so other renderers that
                    // share the original material keep the normal texture; if the Resources lookup
                    // finds nothing, the material is left alone.
                    GetComponent<Renderer>().material = (Material)Instantiate(GetComponent<Renderer>().material);
                    Material m = GetComponent<Renderer>().material;
                    m.SetTexture("_MainTex", hirezTex);
                }
            }
        }
    }

    /// <summary>
    /// Runs the same mesh reset as Awake when play mode ends, so clips do not carry play-mode
    /// meshes or allocation counts back into the editor.
    /// </summary>
    void OnApplicationQuit()
    {
        FlashMovieClip[] fms = GetComponentsInChildren<FlashMovieClip>();
        foreach (FlashMovieClip fmc in fms)
        {
            if (fmc.GetComponent<MeshFilter>() != null)
            {
                fmc.GetComponent<MeshFilter>().mesh = null;
            }

            fmc.spritesAllocated = 0;
        }
    }

    /// <summary>
    /// Returns the names of all loaded sequences in load order, or null rather than an empty array
    /// when the sequence list itself is null.
    /// </summary>
    public string[] getMovieclipNameList()
    {
        List<string> l = new List<string>();

        if (sequences == null)
        {
            return null;
        }


        foreach (FlashAnimationSequence fas in sequences)
        {
            l.Add(fas.name);
        }

        return l.ToArray();
    }

    // Comparison for sorting movieclips in the end of the refreshMovieClipList function.
    static int compareMCByZDepth(FlashDisplayObject x, FlashDisplayObject y)
    {
        // Sorts by local z in descending order, so the child with the larger z comes first.
        return x.transform.localPosition.z < y.transform.localPosition.z ? 1 : (x.transform.localPosition.z > y.transform.localPosition.z) ? -1 : 0;
    }
    static int compareMCByDepth(FlashDisplayObject x, FlashDisplayObject y)
    {
        // Sorts by depth in descending order: depths 1, 5 and 3 come out as 5, 3 and 1.
        // queueSpritesForManager also uses this comparer for included children.
        return x.depth < y.depth ? 1 : (x.depth > y.depth) ? -1 : 0;
    }


    /// <summary>
    /// Walks backwards so that RemoveAt does not shift entries that are still to be checked. It
    /// drops destroyed sprites and sprites whose mother is another manager; sprites with no mother
    /// are kept.
    /// </summary>
    public void refreshSpriteList()
    {
        for (int i = sprites.Count - 1; i >= 0; i--)
        {
            if (sprites[i] == null)
            {
                sprites.RemoveAt(i);
            }
            else
            {
                if (sprites[i].mother != this && sprites[i].mother)
                {
                    sprites.RemoveAt(i);
                }
            }
        }
    }
    /// <summary>
    /// First adds every movieclip in the scene tree, in sorted traversal order, binding clips that
    /// have no sequence by their movieclipname. Clips already in the list keep their place and new
    /// ones are appended. The list is then pruned the same way as refreshSpriteList.
    /// </summary>
    public void refreshMovieClipList()
    {
        FlashMovieClip[] mcs = getSortedScenetreeList();
        foreach (FlashMovieClip fm in mcs)
        {
            if (fm.myseq == null)
            {
                fm.setMySequence(getSequence(fm.movieclipname));
            }
            if (movieClips.IndexOf(fm) == -1)
            {
                movieClips.Add(fm);
            }
        }

        for (int i = movieClips.Count - 1; i >= 0; i--)
        {
            if (movieClips[i] == null)
            {
                movieClips.RemoveAt(i);
            }
            else
            {
                if (movieClips[i].mother != this && movieClips[i].mother)
                {
                    movieClips.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Called with no arguments, it returns a depth-first, pre-order array: each clip comes before
    /// its children, and siblings are ordered by depthSortMode. Recursive calls fill the shared
    /// list and return null.
    /// </summary>
    FlashMovieClip[] getSortedScenetreeList(Transform target = null, List<FlashMovieClip> thelist = null)
    {
        if (thelist == null)
        {
            thelist = new List<FlashMovieClip>();
            getSortedScenetreeList(transform, thelist);
            return thelist.ToArray();
        }

        // Current object
        FlashMovieClip fmc = target.GetComponent<FlashMovieClip>();
        // The root transform is included only if it has a FlashMovieClip itself.
        if (fmc)
        {
            thelist.Add(fmc);
        }

        // Sort child by depth
        List<FlashMovieClip> children = new List<FlashMovieClip>();
        for (int i = 0; i < target.transform.childCount; i++)
        {
            FlashMovieClip childfmc = target.transform.GetChild(i).GetComponent<FlashMovieClip>();
            // Only children that carry a FlashMovieClip are descended into, so clips placed below
            // a plain GameObject are not reached by this traversal.
            if (childfmc)
            {
                children.Add(childfmc);
            }
        }
        if (depthSortMode == eDepthSortMode.byLocalZ)
        { children.Sort(compareMCByZDepth); }
        else
        { children.Sort(compareMCByDepth); }

        // Get sprites from children.
        foreach (FlashMovieClip child in children)
        {
            getSortedScenetreeList(child.transform, thelist);
        }

        return null;
    }

    // Adds a sprite to be managed by this animation manager.
    // FlashSprites can be updated individually even if also managed by this manager,
    // but this manager takes priority and will override any attempts to update the sprite.
    public void registerSprite(FlashSprite fs)
    {
        // A sprite that belongs to a movieclip is drawn through that clip's sequence, so
        // registering it here as well would queue it twice.
        if (fs.parentMC != null)
        {
            return;
        }


        // Duplicate registrations are ignored.
        if (sprites.IndexOf(fs) == -1)
        {
            sprites.Add(fs);
        }
    }
    // Removes a FlashSprite from this manager's control. It can then be updated independently.
    public void unRegisterSprtite(FlashSprite fs)
    {
        // Removing a sprite that is not registered does nothing.
        sprites.Remove(fs);
    }

    // Adds a movieclip to be managed by this animation manager.
    // FlashMovieClips can be updated individually even if also managed by this manager,
    // but this manager takes priority and will override any attempts to update the movieclip.
    public void registerMovieClip(FlashMovieClip fmc)
    {
        // Duplicates are ignored. Afterwards one null entry, left by a destroyed clip, is removed
        // if present, since List.Remove removes only the first match.
        if (movieClips.IndexOf(fmc) == -1)
        {
            movieClips.Add(fmc);
        }
        movieClips.Remove((FlashMovieClip)null);
    }


    // Adds a sprite to be queued internally by this sprite manager
    private void queueSpriteForManager(FlashSprite fs, float[] masterTrans2D = null, Transform masterTrans = null)
    {
        // The TPSprite is created lazily from the sprite's info name the first time the sprite is
        // queued, and is then reused on later frames.
        if (fs.sprite == null)
        {
            dbgNewSpriteCreates++;
            fs.sprite = new TPSpriteManager.TPSprite();
            fs.sprite.info = getSpriteInfo(fs.spriteInfoName);
        }
        // Only the Transform is handed on here; the 2D matrix argument passed to putSpriteInList
        // is null.
        TPSpriteManager.TPSpriteWithTrans tpspt = putSpriteInList(fs.sprite, masterTrans, null);

        tpspt.tint = fs.GetTint();
        // The tint alpha, in bytes, becomes masterAlpha; this replaces any earlier value rather
        // than multiplying it. For example, a tint alpha of 128 gives about 0.502.
        tpspt.masterAlpha = tpspt.tint.a / 255.0f;
    }

    /// <summary>
    /// Rebuilds only this clip's own mesh. The shared queue is emptied first, then the clip's
    /// current frame is queued without a master transform and written into the clip's GameObject.
    /// </summary>
    public void refreshSpecificMesh(FlashMovieClip fm)
    {
        if (fm.myseq == null)
        {
            fm.setMySequence(getSequence(fm.movieclipname));

            if (fm.myseq == null)
            {
                Debug.Log("refreshSpecificMesh: A movieclip was unexpectedly not there: " + fm.movieclipname);
                return;
            }
        }

        clearAllSprites();
        fm.disableAllDisableableSprites();
        fm.myseq.setFrame((int)fm.curFrame);
        fm.myseq.includeChildren = fm.includeChildMovieclips;
        fm.myseq.queueSpritesForManager(fm);

        refreshMesh(fm.gameObject, ref fm.spritesAllocated);
    }

    /// <summary>
    /// Rebuilds every mesh for this frame in two stages: first the shared mesh on the manager's
    /// object, then each object that owns its own mesh, one at a time. The shared mesh has to be
    /// built before the per-object loops, because they clear the queue.
    /// </summary>
    public void refreshMeshes()
    {
        clearAllSprites();
        // Edit mode: the shared mesh takes only top-level clips and sprites whose mode is exactly
        // includeInTopmostMovieClip, and visibility and meshUpdateEnabled are not checked.
        if (!Application.isPlaying)
        {
            // Refresh all movieclips not in anything else
            foreach (FlashMovieClip fm in movieClips)
            {
                if (fm == null)
                { continue; }

                // Clips with a movieclip parent are skipped here; their parent's sequence reaches
                // them through subsequences or included children.
                if (fm.mcparent != null) { continue; }
                if (!fm.gameObject.activeInHierarchy) { continue; }

                if (fm.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent) { continue; }
                if (fm.meshGeneration != FlashDisplayObject.eMeshGenerationType.includeInTopmostMovieClip) { continue; }
                if (fm.myseq == null) { fm.setMySequence(getSequence(fm.movieclipname)); if (fm.myseq == null) { Debug.LogWarning("Movieclip name not found: " + fm.movieclipname); continue; } }
                fm.disableAllDisableableSprites();
                fm.myseq.setFrame((int)fm.curFrame);
                fm.myseq.includeChildren = fm.includeChildMovieclips;
                // The identity matrix and the clip's own Transform act as the master transforms
                // for the top of this clip's sprite tree.
                fm.myseq.queueSpritesForManager(fm, TPSpriteManager.getIdentity(), fm.transform);
            }

            // Refresh all FlashSprites not in anything else
            foreach (FlashSprite fs in sprites)
            {
                if (!fs)
                { continue; }

                if (!fs.gameObject.activeInHierarchy) { continue; }
                if (fs.meshGeneration != FlashDisplayObject.eMeshGenerationType.includeInTopmostMovieClip) { continue; }
                queueSpriteForManager(fs, TPSpriteManager.getIdentity(), fs.transform);
            }

            // Refresh mesh!
            refreshMesh(gameObject, ref spritesAllocated);



            // Refresh the ones managing its own mesh
            foreach (FlashMovieClip fm in movieClips)
            {
                if (fm == null)
                { continue; }

                if (!fm.gameObject.activeInHierarchy) { continue; }
                // This loop handles clips in every mode other than the two that feed a parent or
                // the shared mesh, each built into its own GameObject.
                if (fm.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInTopmostMovieClip) { continue; }
                if (fm.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent) { continue; }
                if (fm.myseq == null) { fm.setMySequence(getSequence(fm.movieclipname)); if (fm.myseq == null) { print("Object not valid: " + fm.name); continue; } }
                if (fm.mcparent != null) { continue; }
                fm.disableAllDisableableSprites();
                // The queue is cleared before each clip so that its mesh contains only its own
                // sprites.
                clearAllSprites();
                fm.myseq.setFrame((int)fm.curFrame);
                fm.myseq.includeChildren = fm.includeChildMovieclips;
                fm.myseq.queueSpritesForManager(fm);

                refreshMesh(fm.gameObject, ref fm.spritesAllocated);
            }
            foreach (FlashSprite fs in sprites)
            {
                if (!fs)
                { continue; }

                if (!fs.gameObject.activeInHierarchy) { continue; }
                if (fs.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInTopmostMovieClip) { continue; }
                clearAllSprites();
                // No Transform is passed here, so the sprite's own mesh gets only the identity 2D
                // matrix.
                queueSpriteForManager(fs, TPSpriteManager.getIdentity());

                refreshMesh(fs.gameObject, ref fs.spritesAllocated);
            }
        }
        else
        {
            // Play mode: mysticTimeTesting skips all mesh work, and invisible objects are also
            // left out. Unlike the edit branch, the shared mesh here takes every mode except
            // ownMesh and includeInParent.
            clearAllSprites();

            // Refresh all movieclips not in anything else
            foreach (FlashMovieClip fm in movieClips)
            {
                if (!fm) { continue; }
                if (mysticTimeTesting) { continue; }

                if (fm.mcparent) { continue; }
                if (!fm.gameObject.activeInHierarchy) { continue; }
                if (!fm.visible) { continue; }
                if (fm.meshGeneration == FlashDisplayObject.eMeshGenerationType.ownMesh) { continue; }
                if (fm.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent) { continue; }
                if (fm.myseq == null)
                {
                    fm.setMySequence(getSequence(fm.movieclipname));
                }
                // This check repeats the mcparent test above because setMySequence runs in
                // between.
                if (fm.mcparent != null) { continue; }
                fm.disableAllDisableableSprites();
                // A clip whose sequence still cannot be found has its sprites disabled and is left
                // out of the mesh for this frame without any warning.
                if (fm.myseq != null)
                {
                    fm.myseq.setFrame((int)fm.curFrame);
                    fm.myseq.includeChildren = fm.includeChildMovieclips;
                    fm.myseq.queueSpritesForManager(fm, TPSpriteManager.getIdentity(), fm.transform);
                }
            }

            // Refresh all FlashSprites not in anything else
            foreach (FlashSprite fs in sprites)
            {
                if (!fs) { continue; }
                if (mysticTimeTesting) { continue; }

                if (!fs.gameObject.activeInHierarchy) { continue; }
                if (!fs.visible) { continue; }
                if (fs.meshGeneration == FlashDisplayObject.eMeshGenerationType.ownMesh) { continue; }
                if (fs.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent) { continue; }
                queueSpriteForManager(fs, TPSpriteManager.getIdentity(), fs.transform);
            }

            // Refresh mesh!
            refreshMesh(gameObject, ref spritesAllocated);

            // Refresh the ones managing its own mesh
            foreach (FlashMovieClip fm in movieClips)
            {
                if (!fm) { continue; }

                if (mysticTimeTesting) { continue; }
                if (!fm.gameObject.activeInHierarchy) { continue; }
                if (fm.meshGeneration != FlashDisplayObject.eMeshGenerationType.ownMesh) { continue; }
                // In play mode, a clip with its own mesh can pause its rebuilding through
                // meshUpdateEnabled; its last mesh is then kept as it is.
                if (!fm.meshUpdateEnabled) { continue; }
                if (fm.myseq == null) { fm.setMySequence(getSequence(fm.movieclipname)); if (fm.myseq == null) { Debug.Log("A movieclip was unexpectedly not there: " + fm.movieclipname + " Probably reload-scripts-while-running madness!"); continue; } }
                if (fm.mcparent != null) { continue; }
                clearAllSprites();
                fm.disableAllDisableableSprites();
                fm.myseq.setFrame((int)fm.curFrame);
                fm.myseq.includeChildren = fm.includeChildMovieclips;
                fm.myseq.queueSpritesForManager(fm);

                refreshMesh(fm.gameObject, ref fm.spritesAllocated);
            }
            foreach (FlashSprite fs in sprites)
            {
                if (!fs) { continue; }

                if (mysticTimeTesting) { continue; }
                if (!fs.gameObject.activeInHierarchy) { continue; }
                if (!fs.meshUpdateEnabled) { continue; }
                if (fs.meshGeneration != FlashDisplayObject.eMeshGenerationType.ownMesh) { continue; }
                clearAllSprites();
                queueSpriteForManager(fs, TPSpriteManager.getIdentity());

                refreshMesh(fs.gameObject, ref fs.spritesAllocated);
            }
        }
    }

    /// <summary>
    /// Points the static TPSpriteManager.curmanager at this manager, resets the per-frame counters,
    /// and then rebuilds all meshes. With several managers, each one sets curmanager to itself
    /// before refreshing.
    /// </summary>
    void Update()
    {
        // STATIC!
        TPSpriteManager.curmanager = this;

        // Resetting variables
        nbSpritesDrawn = 0;
        dbgNumMatrixMult = 0;
        dbgNewSpriteCreates = 0;
        dbgNumTransformsBy2DMatrix = 0;

        refreshMeshes();
    }

    // For Editor preview
    void OnEnable()
    {
        // The order of these steps matters: sprite infos are looked up with getSpriteInfo during
        // parsing, after refreshAtlasData has run, and animation data is loaded before the clip
        // list because refreshMovieClipList binds clips to sequences through getSequence.
        clearAllSprites();
        refreshAtlasData();
        refreshAnimationData();
        refreshMovieClipList();
        refreshSpriteList();
    }

    /// <summary>
    /// Does the same full reload as OnEnable, for callers that need to rerun it on demand.
    /// </summary>
    public void refreshAll()
    {
        clearAllSprites();
        refreshAtlasData();
        refreshAnimationData();
        refreshMovieClipList();
        refreshSpriteList();
    }

    /// <summary>
    /// Linear search by exact name. If names repeat, the first match is returned; if there is no
    /// match, the result is null.
    /// </summary>
    public FlashAnimationSequence getSequence(string byname)
    {
        foreach (FlashAnimationSequence fas in sequences)
        {
            if (fas.name == byname)
            {
                return fas;
            }
        }
        return null;
    }
    public void refreshAnimationData()
    {
        // In edit mode this always reparses, so changes to the assets show up when the manager is
        // re-enabled.
        if (animationDataLoaded && Application.isPlaying)
        {
            return;
        }
        animationDataLoaded = true;

        // The binary asset takes priority whenever both assets are set. XML is parsed with frame
        // spanning on.
        if (animationcomp != null)
        {
            ReadCompressedAnimation(animationcomp);
        }
        else
        {
            ReadXMLAnimation(true);
        }
    }

    /// <summary>
    /// Rebuilds sequences from the XML asset. With no asset, sequences is left empty. Required
    /// attributes that are missing make the Attributes indexer return null, which throws; only the
    /// frame label is optional.
    /// </summary>
    public void ReadXMLAnimation(bool spanFrames)
    {
        // Sequences are replaced before the null check, so clearing the XML asset also clears
        // every sequence.
        sequences = new List<FlashAnimationSequence>();
        if (animationxml == null)
        {
            return;
        }


        // This code clears the dirty caching so the script always runs again
        // when called in OnEnabled.
        FlashMovieClip[] fms = getSortedScenetreeList();
        // Every clip's cached sequence points into the list that is being replaced, so it is
        // cleared here and rebound by name later.
        foreach (FlashMovieClip fm in fms)
        {
            fm.myseq = null;
        }

        List<TPSpriteManager.TPSprite> subsequenceSprites = new List<TPSpriteManager.TPSprite>();
        XmlDocument xmldoc = new XmlDocument();
        xmldoc.LoadXml(animationxml.text);

        XmlNodeList xmlseqs = xmldoc.GetElementsByTagName("sequence");
        int nsprites = 0;
        foreach (XmlNode xseq in xmlseqs)
        {
            FlashAnimationSequence fas = new FlashAnimationSequence(this);
            List<FlashAnimationFrame> tpframelist = new List<FlashAnimationFrame>();
            // Each sequence element becomes one sequence; only frame children are read from it,
            // and any other child is skipped.
            fas.name = xseq.Attributes["name"].Value;
            XmlNodeList frameslist = xseq.ChildNodes;
            foreach (XmlNode xframe in frameslist)
            {
                if (xframe.Name != "frame")
                    continue;

                FlashAnimationFrame tpframe = new FlashAnimationFrame();
                tpframe.flashframenum = int.Parse(xframe.Attributes["num"].Value);
                tpframe.label = xframe.Attributes["label"] != null ? xframe.Attributes["label"].Value : string.Empty;

                XmlNodeList xsprites = xframe.ChildNodes;

                List<TPSpriteManager.TPSprite> tpspritelist = new List<TPSpriteManager.TPSprite>();


                foreach (XmlNode xsprite in xsprites)
                {
                    TPSpriteManager.TPSprite tpsprite = new TPSpriteManager.TPSprite();

                    // Child elements named subsequence, sprite or refpoint set the type; all of
                    // them then share the transform parsing below.
                    if (xsprite.Name == "subsequence")
                    {
                        // Subsequence
                        tpsprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.subsequence;
                        tpsprite.instanceName = xsprite.Attributes["name"].Value;
                        // Subsequences are collected here and linked to their sequence by name
                        // once sequences have been added.
                        subsequenceSprites.Add(tpsprite);
                    }
                    else if (xsprite.Name == "sprite")
                    {
                        // Sprite
                        tpsprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.sprite;
                        string info = makeNameValid(xsprite.Attributes["spritename"].Value);
                        tpsprite.instanceName = xsprite.Attributes["instancename"].Value;
                        tpsprite.info = getSpriteInfo(info);
                        tpsprite.infoName = info;
                        tpsprite.alpha = float.Parse(xsprite.Attributes["alpha"].Value);
                    }
                    else if (xsprite.Name == "refpoint")
                    {
                        // Reference point
                        tpsprite.spriteType = TPSpriteManager.TPSprite.eSpriteType.refpoint;
                        tpsprite.instanceName = xsprite.Attributes["name"].Value;
                        tpsprite.refPointType = xsprite.Attributes["type"].Value;
                        tpsprite.info = null;
                    }

                    

                    tpsprite.position.x = float.Parse(xsprite.Attributes["posx"].Value);
                    // The y position is stored with its sign flipped.
                    tpsprite.position.y = -float.Parse(xsprite.Attributes["posy"].Value);
                    tpsprite.rotation = float.Parse(xsprite.Attributes["angle"].Value);

                    tpsprite.scale.x = float.Parse(xsprite.Attributes["scalex"].Value);
                    tpsprite.scale.y = float.Parse(xsprite.Attributes["scaley"].Value);
                    tpsprite.skew.x = float.Parse(xsprite.Attributes["skewx"].Value);
                    tpsprite.skew.y = float.Parse(xsprite.Attributes["skewy"].Value);
                    tpsprite.z = int.Parse(xsprite.Attributes["z"].Value);
                    tpsprite.framespan = int.Parse(xsprite.Attributes["framespan"].Value);
                    // positionOrig keeps the timeline position, because addSubsequence may later
                    // overwrite position with a scene Transform value.
                    tpsprite.positionOrig = tpsprite.position;

                    tpspritelist.Add(tpsprite);

                    nsprites++;
                }
                tpframe.sprites = tpspritelist.ToArray();
                tpframelist.Add(tpframe);
            }
            fas.frames = tpframelist.ToArray();

            // Frame spanning: a sprite whose framespan is N also appears in the next N-1 frames.
            // The same TPSprite object is inserted into them and its framespan is counted down as
            // it goes.
            if (spanFrames)
            {
                List<TPSpriteManager.TPSprite> lastframespans = new List<TPSpriteManager.TPSprite>();
                for (int i = 0; i < fas.frames.Length; i++)
                {
                    FlashAnimationFrame frame = fas.frames[i];
                    List<TPSpriteManager.TPSprite> newsprites = new List<TPSpriteManager.TPSprite>();
                    newsprites.AddRange(frame.sprites);

                    foreach (TPSpriteManager.TPSprite thespan in lastframespans)
                    {
                        // The carried sprite is placed before the first sprite whose z is not
                        // lower than its own. For example, with z values [1,3,5], a carried z of 4
                        // is inserted at index 2, giving [1,3,4,5].
                        int zindex = 0;
                        foreach (TPSpriteManager.TPSprite cursprite in newsprites)
                        {
                            if (thespan.z > cursprite.z)
                            {
                                zindex++;
                            }
                            else
                            {
                                break;
                            }
                        }
                        newsprites.Insert(zindex, thespan);
                        // This changes the shared object, so after loading, framespan no longer
                        // holds the value that was read from the file.
                        thespan.framespan--;
                    }

                    frame.sprites = newsprites.ToArray();

                    for (int j = lastframespans.Count - 1; j > 0; j--)
                    {
                        TPSpriteManager.TPSprite span = lastframespans[j];
                        if (span.framespan == 1)
                        {
                            lastframespans.RemoveAt(j);
                        }
                    }
                    // Then we copy over all spans to be expanded
                    lastframespans.Clear();
                    foreach (TPSpriteManager.TPSprite cursprite in frame.sprites)
                    {
                        if (cursprite.framespan > 1)
                        {
                            lastframespans.Add(cursprite);
                        }
                    }
                }
            }

            sequences.Add(fas);
            // This runs after each sequence is added and checks every subsequence collected so
            // far, so a reference to a sequence defined later in the XML is linked once that
            // sequence exists. If names repeat, the last match wins.
            foreach (TPSpriteManager.TPSprite ss in subsequenceSprites)
            {
                foreach (FlashAnimationSequence ss2 in sequences)
                {
                    if (ss2.name == ss.instanceName)
                    {
                        ss.subsequence = ss2;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the binary layout: a format version and a sequence count, then for each sequence its
    /// name and frame count, for each frame its label, frame number and sprite count, and for each
    /// sprite its fields in a fixed order. Strings use BinaryReader's length prefix.
    /// </summary>
    private void ReadCompressedAnimation(TextAsset data)
    {
        List<TPSpriteManager.TPSprite> subsequenceSprites = new List<TPSpriteManager.TPSprite>();
        Stream stream = new MemoryStream(data.bytes);
        BinaryReader reader = new BinaryReader(stream);

        // This format version decides which trailing sprite fields are present; it shadows the
        // static version string.
        int version = reader.ReadInt32();
        int nsequences = reader.ReadInt32();
        List<FlashAnimationSequence> tpfaseqlist = new List<FlashAnimationSequence>();
        for (int i = 0; i < nsequences; i++)
        {
            FlashAnimationSequence fas = new FlashAnimationSequence(this);
            fas.name = reader.ReadString();
            int nframes = reader.ReadInt32();

            List<FlashAnimationFrame> tpframelist = new List<FlashAnimationFrame>();
            for (int j = 0; j < nframes; j++)
            {
                FlashAnimationFrame tpframe = new FlashAnimationFrame();
                tpframe.label = reader.ReadString();
                tpframe.flashframenum = reader.ReadInt32();
                int nsprites = reader.ReadInt32();

                List<TPSpriteManager.TPSprite> tpspritelist = new List<TPSpriteManager.TPSprite>();
                for (int k = 0; k < nsprites; k++)
                {
                    TPSpriteManager.TPSprite tpsprite = new TPSpriteManager.TPSprite();
                    tpsprite.spriteType = (TPSpriteManager.TPSprite.eSpriteType)reader.ReadInt32();
                    tpsprite.infoName = reader.ReadString();
                    tpsprite.instanceName = reader.ReadString();
                    // The two ReadSingle calls in each Vector2 run in argument order, x before y,
                    // which is the order in the file.
                    tpsprite.position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    tpsprite.rotation = reader.ReadSingle();
                    tpsprite.scale = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    tpsprite.skew = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    tpsprite.z = reader.ReadInt32();
                    tpsprite.info = getSpriteInfo(tpsprite.infoName);
                    // Fields added in later formats fall back to defaults: framespan 1 before
                    // version 1, alpha 1 before version 2, and an empty refPointType before
                    // version 3.
                    tpsprite.framespan = version >= 1 ? reader.ReadInt32() : 1;
                    tpsprite.alpha = version >= 2 ? reader.ReadSingle() : 1;
                    tpsprite.refPointType = version >= 3 ? reader.ReadString() : string.Empty;
                    // As in the XML path, positionOrig keeps the timeline position apart from
                    // later overrides.
                    tpsprite.positionOrig = tpsprite.position;
                    tpspritelist.Add(tpsprite);
                    if (tpsprite.spriteType == TPSpriteManager.TPSprite.eSpriteType.subsequence)
                    {
                        subsequenceSprites.Add(tpsprite);
                    }
                }
                tpframe.sprites = tpspritelist.ToArray();
                tpframelist.Add(tpframe);
            }
            fas.frames = tpframelist.ToArray();
            tpfaseqlist.Add(fas);

            // Load spans
            List<TPSpriteManager.TPSprite> lastframespans = new List<TPSpriteManager.TPSprite> { };
            // Spanning is always applied to binary data, in the same way as in ReadXMLAnimation;
            // see the worked example there.
            for (int j = 0; j < fas.frames.Length; j++)
            {
                FlashAnimationFrame frame = fas.frames[j];
                List<TPSpriteManager.TPSprite> newsprites = new List<TPSpriteManager.TPSprite>();
                newsprites.AddRange(frame.sprites);

                // First we add all the last spans
                foreach (TPSpriteManager.TPSprite thespan in lastframespans)
                {
                    int zindex = 0;
                    foreach (TPSpriteManager.TPSprite cursprite in newsprites)
                    {
                        if (thespan.z > cursprite.z)
                        {
                            zindex++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    newsprites.Insert(zindex, thespan);
                    thespan.framespan--;
                }

                frame.sprites = newsprites.ToArray();

                for (int k = lastframespans.Count - 1; k > 0; k--)
                {
                    TPSpriteManager.TPSprite span = lastframespans[k];
                    if (span.framespan == 1)
                    {
                        lastframespans.RemoveAt(k);
                    }
                }

                // Then we copy over all spans to be expanded
                lastframespans.Clear();
                foreach (TPSpriteManager.TPSprite cursprite in frame.sprites)
                {
                    if (cursprite.framespan > 1)
                    {
                        lastframespans.Add(cursprite);
                    }
                }
            }
        }
        // The whole list is swapped in at the end, and then subsequences are linked by name, with
        // the last matching sequence winning.
        sequences = tpfaseqlist;
        foreach (TPSpriteManager.TPSprite ss in subsequenceSprites)
        {
            foreach (FlashAnimationSequence ss2 in sequences)
            {
                if (ss2.name == ss.instanceName)
                {
                    ss.subsequence = ss2;
                }
            }
        }
    }

    /// <summary>
    /// Creates a child GameObject that has its own MeshFilter, MeshRenderer and FlashSprite, and
    /// shares this manager's material, so the manager must have a Renderer. If the sprite name is
    /// not in the atlas, an error is logged but the sprite is still returned and registered.
    /// </summary>
    public FlashSprite createSprite(string spritename)
    {
        GameObject fsobj = new GameObject("spr_" + spritename);
        fsobj.transform.parent = transform;
        fsobj.transform.localScale = Vector3.one;
        fsobj.AddComponent<MeshFilter>();
        fsobj.AddComponent<MeshRenderer>();
        fsobj.AddComponent<FlashSprite>();

        // Find correct sprite
        FlashSprite fs = fsobj.GetComponent<FlashSprite>();
        fs.spriteInfoName = spritename;
        fs.sprite = new TPSpriteManager.TPSprite();
        fs.sprite.info = getSpriteInfo(spritename);
        if (fs.sprite.info == null)
        {
            Debug.Log("ERROR ERROR... no sprite found with spritename: " + spritename);
        }
        // Setting mother to this keeps the sprite from being pruned by refreshSpriteList.
        fs.mother = this;


        // Use the same material for the mesh renderer
        MeshRenderer fsmr = fsobj.GetComponent<MeshRenderer>();
        fsmr.sharedMaterial = GetComponent<Renderer>().sharedMaterial;

        // Register that this manager now manages the sprite meshwise in real time
        registerSprite(fs);

        return fs;
    }

    // Puts the movieclip on top.
    public void putMovieclipToTop(FlashMovieClip fm)
    {
        // Moves the clip to the end of the list, so refreshMeshes queues it after all other clips.
        // A clip that was not in the list is simply appended.
        movieClips.Remove(fm);
        movieClips.Add(fm);
    }
    // Puts the movieclip on bottom.
    public void putMovieclipToBottom(FlashMovieClip fm)
    {
        // Moves the clip to the front of the list, so it is queued before all other clips.
        movieClips.Remove(fm);
        movieClips.Insert(0, fm);
    }

    // Puts the FlashSprite on top.
    public void putSpriteToTop(FlashSprite spr)
    {
        // Moves the sprite to the end of the sprite list, so it is queued last among the free
        // sprites.
        sprites.Remove(spr);
        sprites.Add(spr);
    }

    // Returns the depth of this FlashSprite. (its index inside of this FlashAnimationManager's internal list)
    public int getSpriteDepth(FlashSprite spr)
    {
        // Returns -1 if the sprite is not registered.
        return sprites.IndexOf(spr);
    }

    // Create a movieclip
    public FlashMovieClip createMovieClip(string sequencename)
    {
        // Creates a child GameObject with its own mesh components and the manager's material. The
        // clip is bound to its sequence later, through movieclipname.
        GameObject fmcobj = new GameObject("mc_" + sequencename);
        fmcobj.transform.parent = transform;
        fmcobj.transform.localScale = Vector3.one;
        fmcobj.AddComponent<MeshFilter>();
        fmcobj.AddComponent<MeshRenderer>();
        fmcobj.AddComponent<FlashMovieClip>();

        FlashMovieClip fm = fmcobj.GetComponent<FlashMovieClip>();
        fm.movieclipname = sequencename;
        fm.mother = this;

        // Use the same material for the mesh renderer
        MeshRenderer fmcmr = fmcobj.GetComponent<MeshRenderer>();
        fmcmr.sharedMaterial = GetComponent<Renderer>().sharedMaterial;

        fm.myseq = null;
        // With myseq cleared, this refresh binds the new clip to its sequence by movieclipname
        // where the refresh reaches it.
        fm.mother.refreshMeshes();

        // Switching the component off and on makes Unity run its OnDisable and OnEnable handlers
        // on the new clip.
        fm.enabled = false;
        fm.enabled = true;

        return fm;
    }

    /// <summary>
    /// Collects event names from frame labels split on underscores: "sound_jump" and
    /// "soundevent_jump" both give "jump", and "sound_big_boom" gives only "big". A label with
    /// nothing after its prefix has no second part, so indexing it throws. Duplicates are kept.
    /// </summary>
    public string[] getListOfSoundEvents()
    {
        List<string> soundevs = new List<string>();
        foreach (FlashAnimationSequence seq in sequences)
        {
            foreach (FlashAnimationFrame fr in seq.frames)
            {
                string[] lb = fr.label.Split(new char[] { '_' });
                if (lb[0] == "sound" || lb[0] == "soundevent")
                {
                    soundevs.Add(lb[1]);
                }
            }
        }
        return soundevs.ToArray();
    }



    /// <summary>
    /// Forwards the event to a FlashSoundEventHandler on the manager's GameObject; without one, the
    /// event is dropped.
    /// </summary>
    public void OnMovieClipSoundEvent(string soundEvent, FlashMovieClip fmc)
    {
        // First check for FlashSoundEventHandler component
        FlashSoundEventHandler sh = GetComponent<FlashSoundEventHandler>();
        if (sh != null)
        {
            sh.SoundEventReceived(soundEvent, fmc);
        }
    }




    #region FlashAnimXML
    /// <summary>
    /// One named timeline. A single instance is shared by every clip with that name, so curFrameNum
    /// and includeChildren hold whatever the last caller set, and callers must call setFrame and
    /// set includeChildren right before queueSpritesForManager.
    /// </summary>
    public class FlashAnimationSequence
    {
        public FlashAnimationManager mother;

        public string name;

        /// <summary>
        /// Frames are in file order. Spanned sprites are the same objects in several frames, so an
        /// edit to one changes every frame that holds it.
        /// </summary>
        public FlashAnimationFrame[] frames;

        private int curFrameNum;

        /// <summary>
        /// When false, subsequence entries are skipped in the main pass; sprites the owner lists as
        /// on top and included scene children are still queued.
        /// </summary>
        public bool includeChildren = true;

        public FlashAnimationSequence(FlashAnimationManager fa)
        {
            mother = fa;
        }
        public void setFrame(int framenum)
        {
            curFrameNum = framenum;
        }

        public int getFrame()
        {
            return curFrameNum;
        }



        public FlashAnimationFrame getAnimFrame(int framenum)
        {
            // The frame number is used directly, without wrapping, so an index outside the array
            // throws.
            return frames[framenum];
        }

        /// <summary>
        /// Queues the current frame's sprites into mother's sprite queue in three passes: timeline
        /// entries in frame order, the owner's on-top objects, and then scene descendants that are
        /// included in their parent clip. The owner may be null for a subsequence with no matching
        /// scene child, in which case only the first pass runs.
        /// </summary>
        public void queueSpritesForManager(FlashMovieClip mcOwner, float[] masterTrans2D = null, Transform masterTrans = null)
        {
            if (mcOwner && !mcOwner.visible)
            {
                return;
            }

            if (masterTrans2D == null)
            {
                masterTrans2D = TPSpriteManager.getIdentity();
            }

            if (frames.Length == 0)
            {
                return;
            }

            // The frame index wraps: curFrameNum 7 with 5 frames reads frame 2. A negative frame
            // number gives a negative index, which throws.
            FlashAnimationFrame frame = frames[curFrameNum % frames.Length];

        
            bool mcHasTimelineSprites = false; // If mc has sprite children, it will trigger call to mc.spriteWasQueued to determine changes to be made to those sprites
            if (mcOwner != null && mcOwner.spriteChildren.Length > 0)
            {
                mcHasTimelineSprites = true;
            }

            foreach (TPSpriteManager.TPSprite s in frame.sprites)
            {
                // Entries the owner marks as on top are held back here and queued after the others
                // in the next pass.
                if(mcOwner != null && mcOwner.isSpriteOnTop(s))
                {
                    continue;
                }

                if (s.subsequence != null)
                {
                    if (includeChildren)
                        addSubsequence(s, masterTrans2D, masterTrans, mcOwner);
                }
                else
                {
                    addSprite(mcHasTimelineSprites, s, masterTrans2D, masterTrans, mcOwner);
                }
            }

            // Add top sprites/mcs
            if (mcOwner != null)
            {
                foreach (FlashDisplayObject fd in mcOwner.onTop)
                {
                    // An exact type match is used, so a subclass of FlashMovieClip or FlashSprite
                    // in onTop matches neither branch and is not queued.
                    if (fd.GetType() == typeof(FlashMovieClip))
                    {
                        FlashMovieClip fmcChild = (FlashMovieClip)fd;
                        foreach (TPSpriteManager.TPSprite s in frame.sprites)
                        {
                            if (s.instanceName == fmcChild.instanceName)
                            {
                                addSubsequence(s, masterTrans2D, masterTrans, mcOwner);
                            }
                        }
                    }
                    else if (fd.GetType() == typeof(FlashSprite))
                    {
                        FlashSprite fsChild = (FlashSprite)fd;
                        foreach (TPSpriteManager.TPSprite s in frame.sprites)
                        {
                            if (s.instanceName == fsChild.instanceName)
                            {
                                addSprite(mcHasTimelineSprites, s, masterTrans2D, masterTrans, mcOwner);
                            }
                        }
                    }
                }
            }
            


            // Find children
            if (mcOwner != null)
            {
                // Cache only at start of function, as list can change overtime due to destroyimmediate
                List<FlashDisplayObject> fdos = new List<FlashDisplayObject>();
                // GetComponentsInChildren also returns the owner itself and deeper descendants;
                // the parent walk below decides which of them belong to this owner.
                FlashDisplayObject[] fdoslow = mcOwner.GetComponentsInChildren<FlashDisplayObject>();
                foreach(FlashDisplayObject tfdo in fdoslow)
                {
                    if (tfdo.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent)
                    {
                        fdos.Add(tfdo);
                    }
                }
                // Included children are queued in descending depth order, using the same comparer
                // as the scene tree sort.
                fdos.Sort(compareMCByDepth);


                foreach (FlashDisplayObject fd in fdos)
                {
                    if (!fd) { continue; }

                    // Check meshgeneration type for child - make sure it wants to be included...
                    if (fd.meshGeneration == FlashDisplayObject.eMeshGenerationType.includeInParent)
                    {
                        // Check to see if it's own mcparent is set.
                        // IMPORTANT: This code assumes the movieclip is ALWAYS parented to something.
                        bool ownerFound = false;
                        Transform t = fd.transform.parent;
                        // Walks up from the child's parent. Reaching the owner first confirms
                        // ownership, while meeting another FlashMovieClip first means a closer
                        // clip draws this child, so its displayInMovieclip is cleared.
                        while (!ownerFound && t != null)
                        {
                            if (t == mcOwner.transform)
                            {
                                ownerFound = true;
                            }
                            else
                            {
                                if (t.gameObject.GetComponent<FlashMovieClip>() != null)
                                {
                                    // Another MC found!
                                    fd.displayInMovieclip = null;
                                    break;
                                }
                                t = t.parent;
                            }
                        }
                        
                        // Assign parent mc if not already parented to display mc; necessary if child was created at runtime.
                        if (fd.displayInMovieclip == null)
                        {
                            // Sets displayInMovieclip to the nearest FlashMovieClip ancestor. When
                            // that ancestor is not this owner, the check below skips the child.
                            FindParentDisplayMC(fd);
                            if (!fd.displayInMovieclip)
                            {
                                // No movieclip found in structure; this child cannot be included...
                                Debug.LogWarning("FlashMovieclip " + name + " with meshgeneration set to IncludeInParent, has no applicable parent with FlashMovieClip component.");
                                // The loop stops here, so later children in the list are not
                                // queued by this owner in this pass.
                                break;
                            }
                        }

                        // Process all children that wants inclusion that is found to have the current master movieclip as its display mc.
                        if (fd.displayInMovieclip == mcOwner)
                        {

                            // Calculate the childs transform relative to its parent, or if no parent, 'this'.
                            Transform wrtTransform;
                            // A top-level owner with its own mesh measures children relative to
                            // itself; otherwise the child's mother Transform is the reference.
                            if (mcOwner.mcparent == null && mcOwner.meshGeneration == FlashDisplayObject.eMeshGenerationType.ownMesh)
                            { wrtTransform = mcOwner.transform; }
                            else
                            { wrtTransform = fd.GetMother().transform; }


                            // Alternative calculation: inversetransformpoint on matrix:	////// THIS IS THE MATH THAT MAKES NESTED INCLUSIONS WORK
                            Vector3 childPosition = wrtTransform.InverseTransformPoint(fd.transform.position);



                            // The rotation difference is negated, in line with the negated angles
                            // used in addSubsequence.
                            float rotrel = -fd.transform.rotation.eulerAngles.z + wrtTransform.transform.rotation.eulerAngles.z;


                            Vector2 scalerel = fd.transform.lossyScale;
                            // Scale is the ratio of world scales. For example, a child world x
                            // scale of 2 under a reference of 4 gives 0.5. A zero reference scale
                            // gives an infinite result.
                            scalerel.x = scalerel.x * (1.0f / wrtTransform.lossyScale.x);
                            scalerel.y = scalerel.y * (1.0f / wrtTransform.lossyScale.y);
                            float[] subseqtransform = TPSpriteManager.createTransformMatrix(childPosition, rotrel, scalerel, new Vector2());


                            // EASIER TO DEAL WITH MOVIECLIPS
                            if (fd.GetType() == typeof(FlashMovieClip))
                            {
                                FlashMovieClip fm = (FlashMovieClip)fd;


                                // If the child does not have its sequence set (this is normally done in the Update() function, but if it
                                // isn't enabled yet, it won't call Update and this, the sequence is still not set),
                                // we try to find it here ourselves:
                                if (fm.myseq == null)
                                {
                                    // Here the fallback lookup uses the child's instanceName as
                                    // the sequence name, not movieclipname.
                                    fm.myseq = mother.getSequence(fd.instanceName);
                                }


                                if (fm.myseq != null)
                                {
                                    fm.myseq.includeChildren = fm.includeChildMovieclips; // Copy over children flag.

                                    fm.myseq.setFrame((int)fm.curFrame);
                                    // Recursion: the child's sequence queues its own frame under
                                    // the matrix built above, with no Transform passed on.
                                    fm.myseq.queueSpritesForManager(fm, subseqtransform);
                                }
                                else
                                {
                                    Debug.LogWarning("Object " + fm.name + " has no sequence. Should be: " + fd.instanceName);
                                }
                            }
                            else if (fd.GetType() == typeof(FlashSprite))
                            {
                                FlashSprite fs = (FlashSprite)fd;

                                if (fs.sprite == null)
                                {
                                    // A scene sprite that has not been queued before gets its
                                    // TPSprite created here from its info name.
                                    fs.sprite = new TPSpriteManager.TPSprite();
                                    fs.sprite.info = mother.getSpriteInfo(fs.spriteInfoName);
                                }

                                // Create sprite from its info
                                addSprite(mcHasTimelineSprites, fs.sprite, subseqtransform, masterTrans, mcOwner);

                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sets displayInMovieclip to the nearest ancestor with a FlashMovieClip. If there is none,
        /// it is left unchanged.
        /// </summary>
        void FindParentDisplayMC(FlashDisplayObject mc)
        {
            bool parentFound = false;
            Transform t = mc.transform.parent;
            while (!parentFound && t != null)
            {
                FlashMovieClip parentClip = t.gameObject.GetComponent<FlashMovieClip>();
                if (parentClip != null)
                {
                    parentFound = true;
                    mc.displayInMovieclip = parentClip;
                    break;
                }
                t = t.parent;
            }
        }

        /// <summary>
        /// Queues one sprite and sets its tint and masterAlpha. callMCSpriteNotif is true only when
        /// queueSpritesForManager found an owner with sprite children, so mcOwner is then non-null.
        /// </summary>
        private void addSprite(bool callMCSpriteNotif, TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip mcOwner)
        {
            if (s == null)
            {
                return;
            }
            if (callMCSpriteNotif)
            {
                FlashSprite child = null;
                if (mcOwner != null && mcOwner.spriteChildren != null)
                {
                    foreach (FlashSprite fd in mcOwner.spriteChildren)
                    {
                        if (fd == null)
                            continue;
                        // A scene sprite that matches by instanceName and is hidden suppresses the
                        // timeline sprite completely.
                        if (fd.instanceName == s.instanceName && !fd.visible)
                        {
                            return;
                        }
                        else if (fd.instanceName == s.instanceName)
                        {
                            child = fd;
                            break;
                        }
                    }
                }

                // The owner may hand back a different sprite to queue in place of the timeline
                // one.
                TPSpriteManager.TPSprite queuedSprite = mcOwner.spriteWasQueued(s, masterTrans2D, masterTrans);
                TPSpriteManager.TPSpriteWithTrans tpspt = mother.putSpriteInList(queuedSprite, masterTrans, masterTrans2D);
                
                if (mcOwner != null)
                {
                    if (child != null)
                    {
                        // A matching scene sprite's tint is multiplied by the owner's tint;
                        // otherwise the owner's tint is used alone.
                        tpspt.tint = multiplyColors(child.tint, mcOwner.tint);
                    }
                    else
                    {
                        tpspt.tint = mcOwner.tint;
                    }
                }
                else if(child != null)
                {
                    tpspt.tint = child.tint;
                }

                if (mcOwner != null)
                {
                    tpspt.masterAlpha *= mcOwner.alpha;
                }
                // Owner alpha and tint alpha multiply into masterAlpha: an owner alpha of 0.5 and
                // a tint alpha of 128 scale it to about a quarter.
                tpspt.masterAlpha *= tpspt.tint.a / 255.0f;
            }
            else
            {
                // Without sprite children, only the owner's alpha and tint are applied; tint alpha
                // is not folded into masterAlpha on this path.
                TPSpriteManager.TPSpriteWithTrans tpspt = mother.putSpriteInList(s, masterTrans, masterTrans2D);

                if (mcOwner != null)
                {
                    tpspt.masterAlpha *= mcOwner.alpha;
                }
                if (mcOwner != null)
                {
                    tpspt.tint = mcOwner.tint;
                }
            }
            return;
        }



        /// <summary>
        /// Multiplies channel by channel in the 0 to 1 range and truncates back to bytes, so white
        /// leaves the other color unchanged apart from that truncation.
        /// </summary>
        Color32 multiplyColors(Color32 a, Color32 b)
        {
            Color ca = new Color(((float)a.r) / 255, ((float)a.g) / 255, ((float)a.b) / 255, ((float)a.a) / 255);
            Color cb = new Color(((float)b.r) / 255, ((float)b.g) / 255, ((float)b.b) / 255, ((float)b.a) / 255);
            Color cc = ca * cb;
            return new Color32((byte)(cc.r * 255), (byte)(cc.g * 255), (byte)(cc.b * 255), (byte)(cc.a * 255));
        }

        /// <summary>
        /// Queues a nested sequence. Its local matrix is combined with the parent matrix into t,
        /// and a direct child clip whose instanceName matches the subsequence name can override or
        /// follow the timeline transform.
        /// </summary>
        private void addSubsequence(TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip mcOwner)
        {
            float[] t = new float[6];
            mother.calculateTransform(s);
            // t is computed before any Transform values are copied into s below, so those copies
            // change the result only the next time this entry is processed.
            TPSpriteManager.matrixMult(t, s.trans, masterTrans2D);

            FlashMovieClip fmchild = null;
            if (mcOwner != null && mcOwner.getChildren() != null)
            {
                foreach (FlashMovieClip fd in mcOwner.getChildren())
                {
                    // If mcOwner is parent, it can set the values.
                    // Should be added as a direct childen, not as a grandchild
                    if (fd.mcparent == mcOwner && fd.instanceName == s.subsequence.name)
                    {
                        fmchild = fd;
                        break;
                    }
                }
            }
            if (fmchild != null && fmchild.mcparent == mcOwner)
            {
                // An inactive matching child hides the whole subtree for this frame.
                if (!fmchild.gameObject.activeSelf)
                {
                    return;
                }

                // A locked property pushes the timeline value onto the child's Transform. An
                // unlocked one copies the Transform into s and clears s.trans, so the stored
                // matrix no longer matches s.
                if (fmchild.lockPosition)
                { fmchild.transform.localPosition = new Vector3(s.positionOrig.x, s.positionOrig.y, 0); }
                else { s.trans = null; s.position.x = fmchild.transform.localPosition.x; s.position.y = fmchild.transform.localPosition.y; }

                if (fmchild.lockRotation)
                { fmchild.transform.localRotation = Quaternion.Euler(0, 0, -s.rotation); }
                else
                {
                    s.trans = null; s.rotation = -fmchild.transform.rotation.eulerAngles.z;
                }

                if (fmchild.lockScale)
                {
                    fmchild.transform.localScale = new Vector3(s.scale.x, s.scale.y, 1);
                }
                else
                {
                    s.trans = null; s.scale = fmchild.transform.localScale;
                }

                // The child clip's frame and flags replace the shared sequence's state right
                // before it is queued.
                s.subsequence.includeChildren = fmchild.includeChildMovieclips;
                s.subsequence.setFrame((int)fmchild.curFrame);
            }

            // When no child matched, a null owner is passed, so only the timeline entries of the
            // subsequence are queued.
            s.subsequence.queueSpritesForManager(fmchild, t, masterTrans);
        }

        /// <summary>
        /// Variant of addSubsequence for a caller that already has the child clip. It applies the
        /// same lock rules without searching for the child or checking whether it is active, and
        /// copies the rotation without negating it.
        /// </summary>
        private void addSubsequenceB(TPSpriteManager.TPSprite s, float[] masterTrans2D, Transform masterTrans, FlashMovieClip fmchild, FlashMovieClip mcOwner)
        {
            float[] t = new float[6];
            mother.calculateTransform(s);
            TPSpriteManager.matrixMult(t, s.trans, masterTrans2D);


            if (fmchild.lockPosition)
            { fmchild.transform.localPosition = new Vector3(s.positionOrig.x, s.positionOrig.y, 0); }
            else { s.trans = null; s.position.x = fmchild.transform.localPosition.x; s.position.y = fmchild.transform.localPosition.y; }

            if (fmchild.lockRotation)
            { fmchild.transform.localRotation = Quaternion.Euler(0, 0, -s.rotation); }
            else
            {
                s.trans = null; s.rotation = fmchild.transform.rotation.eulerAngles.z;
            }

            if (fmchild.lockScale)
            {
                fmchild.transform.localScale = new Vector3(s.scale.x, s.scale.y, 1);
            }
            else
            {
                s.trans = null; s.scale = fmchild.transform.localScale;
            }

            s.subsequence.includeChildren = fmchild.includeChildMovieclips;
            s.subsequence.setFrame((int)fmchild.curFrame);
            s.subsequence.queueSpritesForManager(fmchild, t, masterTrans);
        }
    }

    /// <summary>
    /// One frame of a sequence: its source frame number, an optional label that may encode a sound
    /// event, and its sprites in z order after spanning.
    /// </summary>
    public class FlashAnimationFrame
    {
        public int flashframenum;
        public TPSpriteManager.TPSprite[] sprites;
        public string label;
        public FlashAnimationFrame()
        {
        }
    }
    #endregion

}
