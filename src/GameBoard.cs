/*
 * Keeps the playing field as a 10 by 20 grid of settled blocks, plus a separate list of blocks in
 * motion, and moves blocks between the two. MakeBlockFall takes a block out of its cell and onto
 * the falling list, and SetBlock takes it off the list and into a cell. InsertBlock keeps each
 * placed block's X and Y equal to its cell. Each removal and destroy method returns at once while
 * GameDataManager.IsSaving is true, so a save in progress reads an unchanged grid and list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameBoard
{
    /// <summary>
    /// Indexed [column, row], and a null cell is empty.
    /// </summary>
    private BlockScript[,] gameBoard;

    private List<BlockScript> fallingBlocks;

    private BlockScript blockPrefab;

    private int boardWidth = 10;

    private int boardHeight = 20;

    public GameBoard()
    {
        gameBoard = new BlockScript[boardWidth, boardHeight];

        fallingBlocks = new List<BlockScript>();

        blockPrefab = Resources.Load<BlockScript>("Prefabs/Block");
    }

    public List<BlockScript> FallingBlocks { get { return fallingBlocks; } }

    /// <summary>
    /// GetUpperBound gives the last valid index, not the count: 9 for the 10 columns here, and
    /// BoardHeight gives 19 for the 20 rows.
    /// </summary>
    public int BoardWidth { get { return gameBoard.GetUpperBound(0); } }

    public int BoardHeight { get { return gameBoard.GetUpperBound(1); } }

    public BlockScript[,] Board { get { return gameBoard; } }

    public void ForceCombinations()
    {
        // ToArray iterates a copy, so OnAnimationStop may change fallingBlocks without breaking
        // the loop; only combining blocks with a block beneath are pushed to finish.
        foreach(var block in fallingBlocks.ToArray())
        {
            if (block.IsCombining && block.BottomBlock != null)
            {
                block.OnAnimationStop();
            }
        }
    }

    public bool ContainsBlock(BlockScript block)
    {
        // Scans all 200 cells, so a block that is only on the falling list gives false.
        for(int i = 0; i < boardWidth; ++i)
        {
            for(int j = 0; j < boardHeight; ++j)
            {
                var script = GetBlock(i, j);
                if(script != null && script.Equals(block))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void MakeBlockFall(int x, int y)
    {
        MakeBlockFall(x, y, false);
    }

    public void MakeBlockFall(int x, int y, bool fast)
    {
        // GetBlock does no bounds check, so x and y must lie inside the grid; an empty cell makes
        // this call do nothing.
        var block = GetBlock(x, y);
        if (block != null)
        {
            // The cell is cleared before the block joins the list, so it is not held in both
            // places.
            InsertBlock(null, x, y);
            FallingBlocks.Add(block);
            block.StartFalling(fast);
        }
    }

    public void DestroyBlock(int x, int y)
    {
        if (GameDataManager.IsSaving)
            return;
        var block = GetBlock(x, y);
        InsertBlock(null, x, y);
        // When the cell was empty, block is null, the list check finds nothing and only the
        // Destroy is skipped.
        if (FallingBlocks.Contains(block))
        {
            FallingBlocks.Remove(block);
        }
        if (block != null)
        {
            GameObject.Destroy(block.gameObject);
        }
    }

    public void RemoveBlockFromSolidState(BlockScript block)
    {
        if (GameDataManager.IsSaving)
            return;
        if (block == null)
            return;
        // Only the cell is cleared: the block is not destroyed and the falling list is untouched.
        // break leaves only the inner loop, so the remaining columns are still scanned.
        for(int i = 0; i < boardWidth; ++i)
        {
            for(int j = 0; j < boardHeight; ++j)
            {
                if(GetBlock(i, j) == block)
                {
                    Board[i, j] = null;
                    break;
                }
            }
        }
    }

    public void DestroyBlock(BlockScript block)
    {
        if (GameDataManager.IsSaving)
            return;
        if (block == null)
            return;
        for(int i = 0; i < boardWidth; ++i)
        {
            for(int j = 0; j < boardHeight; ++j)
            {
                if(GetBlock(i, j) == block)
                {
                    Board[i, j] = null;
                    break;
                }
            }
        }
        // The list removal runs whether or not the block was found in the grid, so this handles
        // settled and falling blocks alike.
        if(FallingBlocks.Contains(block))
        {
            FallingBlocks.Remove(block);
        }
        GameObject.Destroy(block.gameObject);
    }

    public void DestroyFallingBlock(BlockScript block)
    {
        if (GameDataManager.IsSaving)
            return;
        // A block that is not on the falling list is left alone, even if it sits in the grid.
        if(block != null && FallingBlocks.Contains(block))
        {
            FallingBlocks.Remove(block);
            GameObject.Destroy(block.gameObject);
        }
    }

    public BlockScript CreateBlock(Vector3 position)
    {
        // The new block starts on the falling list and has no cell until SetBlock places it.
        var block = GameObject.Instantiate(blockPrefab, position, new Quaternion());
        FallingBlocks.Add(block);
        return block;
    }

    public BlockScript GetBlock(int boardX, int boardY)
    {
        return gameBoard[boardX, boardY];
    }

    public void SetBlock(BlockScript script, int boardX, int boardY)
    {
        // Negative coordinates are clamped to 0; values past the last index are not clamped.
        if (boardX < 0) boardX = 0;
        if (boardY < 0) boardY = 0;
        var currentScript = GetBlock(boardX, boardY);
        if(currentScript != null && script != null)
        {
            // Setting a block onto its own cell changes nothing.
            if(currentScript == script)
            {
                return;
            }
            Debug.Log("A block was set over another block! INFO: x: " + boardX 
                                          + " y: " + boardY +
                                          " current: " + currentScript.BlockValue 
                                          + " New: " + script.BlockValue);
            // On an occupied cell, the incoming block moves one row up if that cell is empty and
            // is destroyed otherwise. The recursive SetBlock also takes it off the falling list.
            if (GetBlock(boardX, boardY + 1) == null)
            {
                Debug.Log("No block above!");
                // Places the block at the world position of row boardY + 1, the same mapping the
                // loader uses: for boardX 4 and boardY 5 it lands in cell (4, 6) at (-0.25,
                // -0.25).
                int x = boardX - 4;
                int y = boardY - 5;
                SetBlock(script, boardX, boardY + 1);
                script.transform.position = new Vector3(x / 2f - 0.25f, y / 2f - 0.25f);
                script.CheckCombination();
            }
            else
            {
                Debug.Log("Block above! Block above type: " + GetBlock(boardX, boardY + 1).BlockValue);
                GameObject.Destroy(script.gameObject);
            }
            return;
        }
        if(script != null && FallingBlocks.Contains(script))
        {
            FallingBlocks.Remove(script);
        }
        InsertBlock(script, boardX, boardY);
    }

    public BlockScript CreateAndSetBlock(Vector3 position, int boardX, int boardY)
    {
        var block = GameObject.Instantiate(blockPrefab, position, new Quaternion());

        // Unlike CreateBlock, the new block goes straight into the grid and never onto the falling
        // list, and any block already in the cell is destroyed.
        if(gameBoard[boardX, boardY] != null && gameBoard[boardX, boardY] != block)
        {
            GameObject.Destroy(gameBoard[boardX, boardY].gameObject);
        }

        InsertBlock(block, boardX, boardY);

        return block;
    }

    private void InsertBlock(BlockScript script, int boardX, int boardY)
    {
        if(script != null)
        {
            // A block's own coordinates follow its cell here, and a null script just empties the
            // cell.
            script.X = boardX;
            script.Y = boardY;
        }
        gameBoard[boardX, boardY] = script;
    }
}
