/*
 * Lays out a ticket-shaped background from the sprites under a child named "WithPattern". It
 * resizes the Contents sprite from Width, Height and TopHeight and tints the pieces. Refresh runs
 * at Start and can be called again after fields change. It first recognises children by name
 * against Part, re-anchors the bottom pieces, resizes and places Contents, and then snaps every
 * sprite and refreshes its anchors. WidthHeightPriority picks the cut-line layout, with the
 * CutLine parts and the dotted and scissor children shown, or the plain layout with them hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;


public class UITicketBackground : MonoBehaviour
{
    /// <summary>
    /// Child names must match these exactly; the order matters because BottomLeft..BottomRight and
    /// "before CutLine" are compared as numbers.
    /// </summary>
    enum Part
    {
        Top,
        Contents,
        BottomLeft,
        BottomCenter0,
        BottomCenter1,
        BottomCenter2,
        BottomRight,
        CutLine,
        CutLineContents,
    }
    
    public int TopHeight = 0;
    public bool TopColored = false;
    public int Width = DefaultWidth;
    public int Height = DefaultHeight;
    public bool WidthHeightPriority = true;
    public Color Color = Color.white;
    public Color TopColor = Color.white;
    public Color CutLineColor = Color.white;
    
    static readonly int DefaultWidth = 200;
    static readonly int DefaultHeight = 300;
    static readonly int BottomHeight = 80;
    static readonly int BottomOverlap = 2; //『ってて3』をなくす為、微妙にオーバーラップさせる

    void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        List<UISprite> childSpriteList = new List<UISprite>();
        List<UISprite> withTopSpriteList = new List<UISprite>();

        UISprite topSprite = null;
        UISprite contentsSprite = null;
        UISprite offContentsSprite = null;

        GameObject withPattern = gameObject.GetChildByName("WithPattern");
        // Without a WithPattern child nothing changes, not even the cut line children.
        if(withPattern == null)
            return;

        for(int i = 0; i < withPattern.transform.childCount; i++)
        {
            GameObject child = withPattern.transform.GetChild(i).gameObject;
            UISprite sprite = child.GetComponent<UISprite>();
            if(sprite == null)
                continue;
            childSpriteList.Add(sprite);

            // A sprite with an unknown name still gets snapped and re-anchored below, but keeps
            // its color and active state.
            if(Enum.IsDefined(typeof(Part), child.name))
            {
                sprite.color = Color;
                    
                Part part = (Part)Enum.Parse(typeof(Part), child.name);

                if(part == Part.Top)
                    topSprite = sprite;
                else if(part == Part.Contents)
                    contentsSprite = sprite;
                else if(part == Part.CutLineContents)
                    offContentsSprite = sprite;
                else if(Part.BottomLeft <= part && part <= Part.BottomRight)
                    withTopSpriteList.Add(sprite);
                
                // CutLine and CutLineContents show only in the cut-line layout; all other parts
                // are always activated.
                if(WidthHeightPriority || part < Part.CutLine)
                    child.SetActive(true);
                else
                    child.SetActive(false);
            }
        }

        //上端を付けるか
        for(int i = 0; i < withTopSpriteList.Count; i++)
        {
            UISprite targetSprite = withTopSpriteList[i];
            // If neither anchor sprite exists, the bottom pieces keep their current anchor
            // targets.
            if(WidthHeightPriority && offContentsSprite != null){
                targetSprite.bottomAnchor.target = offContentsSprite.transform;
                targetSprite.topAnchor.target = offContentsSprite.transform;
            }
            else if(contentsSprite != null){
                targetSprite.bottomAnchor.target = contentsSprite.transform;
                targetSprite.topAnchor.target = contentsSprite.transform;
            }
            
            // Deactivated here and reactivated once Contents has its new size.
            targetSprite.gameObject.SetActive(false);
        }

        if(contentsSprite != null){
            contentsSprite.width = Width;
            // Removes two bottom bands and adds the overlap: with Height 300 this gives 300 - 160
            // + 2 = 142.
            contentsSprite.height = Height - (BottomHeight * 2) + BottomOverlap;
            Vector3 newLocalPosition = contentsSprite.transform.localPosition;

            if(WidthHeightPriority  && offContentsSprite != null)
            {
                // Also leaves room for the cut-line band and top: with TopHeight 0, 142 becomes
                // 62.
                contentsSprite.height -= (BottomHeight + TopHeight);
                // Places the top edge of CutLineContents TopHeight + 2 below its bottom offset, so
                // with TopHeight 0 the two offsets differ by 2.
                offContentsSprite.topAnchor.absolute = offContentsSprite.bottomAnchor.absolute - (TopHeight + BottomOverlap); 
                // Integer math, continuing the example: (62 - 2) / 2 + 0 + 160 - 150 = 40.
                newLocalPosition.y = ((contentsSprite.height - BottomOverlap)/2) + TopHeight + BottomHeight*2 - (Height/2);
            }
            else
                newLocalPosition.y = 0;
            
            contentsSprite.transform.localPosition = newLocalPosition;
        }

        //BottomTopの再描画
        for(int i = 0; i < withTopSpriteList.Count; i++)
        {
            UISprite sprite = withTopSpriteList[i];
            sprite.gameObject.SetActive(true);
        }

        //大きさ調整
        for(int i = 0; i < childSpriteList.Count; i++)
        {
            UISprite sprite = childSpriteList[i];
            // Runs after Contents is resized so anchored pieces follow its new size.
            sprite.MakePixelPerfect();
            sprite.UpdateAnchors();
        }

        //『トップ』の色
        if(TopColored && topSprite != null)
            topSprite.color = TopColor;

        //切り取り線関連
        string[] offLinsNameList = {"CutLineDottedLeft", "CutLineDottedRight", "CutLineScissor"};
        // The cut line children are looked up directly under this object, not under WithPattern;
        // their visibility follows WidthHeightPriority.
        for(int i = 0; i < transform.childCount; i++)
        {
            GameObject child = transform.GetChild(i).gameObject;
            bool end = false;
            if(child.name == offLinsNameList[0])
                end = true;
            else if(child.name == offLinsNameList[1])
                end = true;
            else if(child.name == offLinsNameList[2])
                end = true;
            
            if(end){
                child.SetActive(WidthHeightPriority);
                UISprite offLineSprite = child.GetComponent<UISprite>();
                if(offLineSprite != null)
                    offLineSprite.color = CutLineColor;
            }
        }
    }
}
