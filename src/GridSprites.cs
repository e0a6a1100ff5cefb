using System.Collections.Generic;
using UnityEngine;

// The sprites and objects GameLogic shows on one board cell (GameLogic.m_gridBackImage).
public class GridSprites
{
    public Transform trans;
    public UISprite layer0;
    public UISprite layer1;
    public UISprite layer2;
    public UISprite layer4;
    public UISprite layerFlash;
    public Transform layerDoor;
    public Transform bigGrid;
    public Transform chocoMachine;
    public UISprite flowerBg;
    public List<UISprite> flowerImgs;
    public Transform bottle;
    public UISprite bottleImg;
    public Dictionary<TDirection, UISprite> ropes;
    public GameObject specialExit;
    public GameObject portalFrom;
    public GameObject portalTo;
    public UISprite transporter;

    public void DestoryLayers()
    {
        Destroy(trans);
        Destroy(layer0);
        Destroy(layer1);
        Destroy(layer2);
        Destroy(layer4);
        Destroy(layerFlash);
        Destroy(layerDoor);
        Destroy(bigGrid);
        Destroy(chocoMachine);
        Destroy(flowerBg);
        Destroy(bottle);
        trans = null;
        layer0 = layer1 = layer2 = layer4 = layerFlash = null;
        layerDoor = bigGrid = chocoMachine = bottle = null;
        flowerBg = bottleImg = null;
        flowerImgs = null;
        if (ropes != null)
        {
            foreach (UISprite rope in ropes.Values)
            {
                Destroy(rope);
            }
            ropes = null;
        }
    }

    private static void Destroy(Component component)
    {
        if (component != null)
        {
            Object.Destroy(component.gameObject);
        }
    }
}
