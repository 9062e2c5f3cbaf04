/*
 * Manages one falling piece as a square grid of blocks, indexed by offset from the middle cell,
 * where each cell is half a world unit wide. AddBox builds the piece cell by cell. HandleSwipe and
 * HandleRotation move it only after linecasts against the "Solid" layer find room, and each move
 * keeps the left, right, top and bottom limits and the indicator in step. Update polls the falling
 * blocks every frame, and once none is still falling, StopFalling clears the piece and asks
 * GameManager for the next drop. RestartFall rebuilds the grid from blockImage and puts every
 * block back at its spawn position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoxHolderScript : MonoBehaviour
{
    /// <summary>
    /// Side length of the grid. StopFalling sets it to 0, so it has to be set again before the next
    /// piece is built with AddBox.
    /// </summary>
    public int BoxesLength;
    //boxCount = number of boxes per side of the grid
    public FallingBlockIndicator Indicator;
    //indicator for width of box
    [HideInInspector]
    public List<BlockScript> fallingBlocks;
    //the boxes that are currently active to be dropped
    [HideInInspector]
    public BlockScript[,] blockImage; //this one is just used for restarting falling pieces
    [HideInInspector]
    public BlockScript[,] blocks;
    [HideInInspector]
    public BlockScript centerBox;
    /// <summary>
    /// Extents in cells relative to the middle cell: left and bottom stay 0 or negative, right and
    /// top stay 0 or positive.
    /// </summary>
    int rightLimit;
    int leftLimit;
    int topLimit;
    int bottomLimit;
    /// <summary>
    /// Column of the center block counted from spawn, so centerX plus a limit gives the indicator's
    /// absolute column.
    /// </summary>
    int centerX;
    public bool IsFallPaused;
    [HideInInspector]
    public bool IsFalling = true;

    private void Update()
    {
        if (blocks == null || IsFallPaused || GameManager.IsPaused || GameManager.IsGameOver)
            return;
        // The piece counts as landed only when every block in fallingBlocks has stopped; a single
        // block still falling keeps it active.
        IsFalling = false;
        foreach (var block in fallingBlocks)
        {
            if (!IsFalling && block.IsFalling)
            {
                IsFalling = true;
                break;
            }
        }
        if (!IsFalling)
            StopFalling();
    }

    /// <summary>
    /// Restores the piece as first built. Blocks come from blockImage, are taken out of the board's
    /// solid state so they can fall again, and go back to their spawn positions, with limits and
    /// centerX recomputed from zero.
    /// </summary>
    public void RestartFall()
    {
        blocks = new BlockScript[BoxesLength, BoxesLength];
        IsFalling = true;
        IsFallPaused = false;
        rightLimit = leftLimit = topLimit = bottomLimit = 0;
        centerX = 0;
        int middle = BoxesLength / 2;
        for (int i = 0; i < BoxesLength; ++i)
        {
            int xFromCenter = i - middle;
            for (int j = 0; j < BoxesLength; ++j)
            {
                BlockScript block = blockImage[i, j];
                if (block == null)
                    continue;

                GameManager.Instance.Board.RemoveBlockFromSolidState(block);

                int yFromCenter = j - middle;

                // Same spawn formula as AddBox: offset (1, -1) gives world position (0.75, 3.75).
                Vector3 offset = new Vector3((float)xFromCenter / 2 + 0.25f, (float)yFromCenter / 2 + 4.25f, 0);
                block.transform.position = offset;
                blocks[i, j] = block;
                block.StartFalling();
                // check for centerBox
                if (xFromCenter == 0 && yFromCenter == 0)
                    centerBox = block;
                // check if any new limits were made
                if (xFromCenter < leftLimit)         //left block
                    leftLimit = xFromCenter;
                else if (xFromCenter > rightLimit)   //right block
                    rightLimit = xFromCenter;
                if (yFromCenter > topLimit)         //top block
                    topLimit = yFromCenter;
                else if (yFromCenter < bottomLimit) //bottom block
                    bottomLimit = yFromCenter;
            }
        }
    }

    /// <summary>
    /// Only widens the limits, never narrows them. centerX comes from the center block's x: x =
    /// 0.75 gives (int)(0.5 * 2) = 1 column.
    /// </summary>
    public void UpdateLimits()
    {
        int middle = BoxesLength / 2;

        // update block limits
        for (int i = 0; i < BoxesLength; ++i)
        {
            for (int j = 0; j < BoxesLength; ++j)
            {
                if (i == middle && j == middle)
                    continue;
                BlockScript block = blocks[i, j];
                if (block == null)
                    continue;
                int xFromCenter = i - middle;
                int yFromCenter = j - middle;
                // check if any new limits were made
                if (xFromCenter < leftLimit)         //left block
                    leftLimit = xFromCenter;
                else if (xFromCenter > rightLimit)   //right block
                    rightLimit = xFromCenter;
                if (yFromCenter > topLimit)         //top block
                    topLimit = yFromCenter;
                else if (yFromCenter < bottomLimit) //bottom block
                    bottomLimit = yFromCenter;
            }
        }
        // update limits in unity units
        centerX = centerBox != null ? (int)((centerBox.transform.position.x - 0.25f) * 2) : 0;
        Indicator.SetIndicatorWidth(centerX + leftLimit, centerX + rightLimit);
    }

    /// <summary>
    /// Sets IsFallPaused, which makes Update skip its landing check until ResumeFall clears it.
    /// </summary>
    public void PauseFall()
    {
        foreach (var block in fallingBlocks)
            block.StopFalling(false);
        IsFallPaused = true;
        Debug.Log("Fall paused");
    }

    public void ResumeFall()
    {
        foreach (var block in fallingBlocks)
            if (block.gameObject != null)
                block.StartFalling();
        IsFallPaused = false;
        Debug.Log("Fall resumed");
    }

    /// <summary>
    /// Places a new block at the given cell offset and records it in blocks, blockImage and
    /// fallingBlocks; the first call after StopFalling creates both grids at the current
    /// BoxesLength.
    /// </summary>
    public void AddBox(int xFromCenter, int yFromCenter)
    {
        if (blocks == null)
        {
            blocks = new BlockScript[BoxesLength, BoxesLength];
            blockImage = new BlockScript[BoxesLength, BoxesLength];
        }
        if (fallingBlocks == null)
            fallingBlocks = new List<BlockScript>();

        int middle = BoxesLength / 2;
        int index_x = xFromCenter + middle;
        int index_y = yFromCenter + middle;
        // Offsets at or past the upper edge of the grid are dropped, so with BoxesLength 3 only
        // offsets up to 1 are kept.
        if (index_x >= BoxesLength || index_y >= BoxesLength)
            return;

        Vector3 pos = new Vector3((float)xFromCenter / 2 + 0.25f, (float)yFromCenter / 2 + 4.25f, 0);
        BlockScript block = GameManager.Instance.Board.CreateBlock(pos);

        // create the actual block
        blocks[index_x, index_y] = block;
        // create the image for restarting falls
        blockImage[index_x, index_y] = block;
        // add it to fallingBlocks
        fallingBlocks.Add(block);
        // check for centerBox
        if (xFromCenter == 0 && yFromCenter == 0)
            centerBox = block;
        // check if any new limits were made
        if (xFromCenter < leftLimit)         //left block
            leftLimit = xFromCenter;
        else if (xFromCenter > rightLimit)   //right block
            rightLimit = xFromCenter;
        if (yFromCenter > topLimit)         //top block
            topLimit = yFromCenter;
        else if (yFromCenter < bottomLimit) //bottom block
            bottomLimit = yFromCenter;
    }

    /// <summary>
    /// Uses the limits without centerX, which matches a piece that has not been swiped yet.
    /// </summary>
    public void SetIndicators()
    {
        Indicator.SetIndicatorWidth(leftLimit, rightLimit);
    }

    /// <summary>
    /// Shifts the falling blocks sideways by xMovement columns, unless a linecast from the center
    /// block finds a solid too close on either side.
    /// </summary>
    public void HandleSwipe(int xMovement)
    {
        if (blocks == null)
            return;

        Vector2 source = centerBox.transform.position;
        // hit test right
        RaycastHit2D hit = Physics2D.Linecast(source, source + Vector2.right * 10, LayerMask.GetMask("Solid"));
        // hit.distance is in world units, and doubling it gives cells. With a solid 1.5 units to
        // the right, the bound is 2.75, so rightLimit 2 plus a move of 1 is refused.
        if (rightLimit + xMovement > hit.distance * 2 - 0.25)
            return;
        // hit test left
        hit = Physics2D.Linecast(source, source + Vector2.left * 10, LayerMask.GetMask("Solid"));
        if (leftLimit + xMovement < -hit.distance * 2 + 0.25)
            return;

        centerX += xMovement;
        Vector3 change = new Vector3((float)xMovement / 2, 0);
        foreach (var block in blocks)
        {
            if (block != null)
            {
                // Blocks that already landed stay where they are.
                if (!block.IsFalling)
                    continue;
                // Destination moves with the position so the fall target follows the swipe.
                block.Destination = block.Destination + change;
                block.transform.position = block.transform.position + change;
            }
        }
        if (!GameManager.IsPaused && !GameManager.IsGameOver)
            Indicator.MoveIndicator(xMovement);
    }

    /// <summary>
    /// Turns the piece a quarter turn, counterclockwise when left is true: a block at offset (x, y)
    /// goes to (-y, x), or to (y, -x) for the other direction.
    /// </summary>
    public void HandleRotation(bool left)
    {
        if (BoxesLength <= 1)
            return;

        // Once any block of the piece has landed, the piece can no longer turn.
        foreach (var block in fallingBlocks)
            if (block != null && !block.IsFalling)
                return;

        Vector2 source = centerBox.transform.position;
        // hit test right
        RaycastHit2D hit = Physics2D.Linecast(source, source + Vector2.right * 10, LayerMask.GetMask("Solid"));
        // After a left turn the new right limit is -bottomLimit, and after a right turn it is
        // topLimit, so that value is checked against the room to the right. The next test checks
        // the new left extent the same way.
        float hitDist = hit.distance * 2 - 0.25f;
        if ((left && -bottomLimit > hitDist) ||
            (!left && topLimit > hitDist))
            return;
        // hit test left
        hit = Physics2D.Linecast(source, source + Vector2.left * 10, LayerMask.GetMask("Solid"));
        hitDist = hit.distance * 2 + 0.25f;
        if ((!left && -bottomLimit > hitDist) ||
            (left && topLimit > hitDist))
            return;

        // rotate blocks
        for (int layer = 0; layer < BoxesLength / 2; layer++)
        {
            for (int i = layer; i < BoxesLength - 1 - layer; i++)
            {
                // this is really messy but it works
                BlockScript topLayer = blocks[layer, i];
                BlockScript rightLayer = blocks[i, BoxesLength - 1 - layer];
                BlockScript bottomLayer = blocks[BoxesLength - 1 - layer, BoxesLength - 1 - i];
                BlockScript leftLayer = blocks[BoxesLength - 1 - i, layer];
                if (left)
                {
                    blocks[BoxesLength - 1 - i, layer] = topLayer;
                    blocks[layer, i] = rightLayer;
                    blocks[i, BoxesLength - 1 - layer] = bottomLayer;
                    blocks[BoxesLength - 1 - layer, BoxesLength - 1 - i] = leftLayer;
                }
                else
                {
                    blocks[i, BoxesLength - 1 - layer] = topLayer;
                    blocks[BoxesLength - 1 - layer, BoxesLength - 1 - i] = rightLayer;
                    blocks[BoxesLength - 1 - i, layer] = bottomLayer;
                    blocks[layer, i] = leftLayer;
                }
            }
        }
        // move blocks to new position
        Vector3 center = getCenterVector();
        int middle = BoxesLength / 2;
        for (int i = 0; i < BoxesLength; ++i)
        {
            for (int j = 0; j < BoxesLength; ++j)
            {
                if (i == middle && j == middle)
                    continue;
                BlockScript block = blocks[i, j];
                if (block == null || !block.IsFalling)
                    continue;
                Vector3 offset = new Vector3((float)(i - middle) / 2, (float)(j - middle) / 2);
                block.transform.position = center + offset;
            }
        }
        // update limits
        int tmp = leftLimit;
        if (left)
        {
            leftLimit = -topLimit;
            topLimit = rightLimit;
            rightLimit = -bottomLimit;
            bottomLimit = tmp;
        }
        else
        {
            leftLimit = bottomLimit;
            bottomLimit = -rightLimit;
            rightLimit = topLimit;
            topLimit = -tmp;
        }
        // update indicator
        Indicator.SetIndicatorWidth(centerX + leftLimit, centerX + rightLimit);
    }

    /// <summary>
    /// Makes each block that is still falling drop fast; blocks that already landed are skipped.
    /// </summary>
    public void DropBlocks()
    {
        foreach (var block in fallingBlocks)
            if (block.IsFalling)
                block.DropFast();
    }

    /// <summary>
    /// Ends the piece. blocks becomes null, so Update does nothing until AddBox builds the next
    /// piece, and IsFalling is set back to true so that piece starts out as falling.
    /// </summary>
    void StopFalling()
    {
        fallingBlocks.Clear();
        blocks = null;
        IsFalling = true;
        rightLimit = leftLimit = topLimit = bottomLimit = 0;
        centerX = 0;
        BoxesLength = 0;
        centerBox = null;
        GameManager.Instance.SignalNextDrop();
    }

    /// <summary>
    /// World position of the grid's middle cell, used as the pivot in HandleRotation.
    /// </summary>
    Vector3 getCenterVector()
    {
        int middle = BoxesLength / 2;
        return blocks[middle, middle].transform.position;
    }
}
