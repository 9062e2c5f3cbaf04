/*
 * Stores a game in progress in SavedGame.dat under Application.persistentDataPath and rebuilds it
 * later. Save reads the live board and block holder from GameManager into a SavedGame, and
 * WriteSavedGame writes it as one flat binary record. Load reads the record back through
 * ReadSavedGame and returns null when the file is missing or unreadable. CreateBoardFromSavedGame
 * then turns the result into a new GameBoard and a refilled block holder. IsSaving is raised for
 * the length of Save, and IsLoading while reading or rebuilding.
 */
using UnityEngine;
using System.IO;
using DG.Tweening;

public static class GameDataManager
{
    public static bool IsSaving = false;

    public static bool IsLoading;

    [System.Serializable]
    public class SavedGame
    {
        public int Score;
        public bool CanUndo;
        public bool HasUsedUndo;
        /// <summary>
        /// Block types by [column, row], with -1 for an empty cell.
        /// </summary>
        public int[,] GameBoard;
        /// <summary>
        /// Save sizes this with spare slots, so trailing entries may be null.
        /// </summary>
        public FallingBlock[] FallingBlocks;
        public int BoxLength;
    }

    [System.Serializable]
    public class FallingBlock
    {
        public int BlockType;
        public int boxX;
        public int boxY;
        public bool IsInBoxHolder;

        /// <summary>
        /// Kept as two floats. Location converts them to and from Vector2, and assigning a Vector3
        /// there keeps only x and y.
        /// </summary>
        private float x, y;

        public Vector2 Location { get { return new Vector2 ( x, y ); } set { Fill(value); } }

        private void Fill(Vector2 vec)
        {
            x = vec.x;
            y = vec.y;
        }
    }

    public static void Save()
    {
        // Once the game is over nothing is saved, and any existing save file stays in place.
        if (GameManager.IsGameOver)
            return;
        Debug.Log("Saving " + GameManager.Instance.blockHolder.BoxesLength);
        // IsSaving goes up before ForceCombinations, so any GameBoard destroy call made during the
        // forced combinations is skipped and the snapshot below stays whole.
        IsSaving = true;
        DeleteGameData();
        GameManager.Instance.Board.ForceCombinations();
        var location = Application.persistentDataPath + "/SavedGame.dat";
        var file = File.Create(location);
        var data = new SavedGame();
        var gameBoard = GameManager.Instance.Board.Board;
        // Undo is stored as HasUsedUndo, the inverse of CanUndo(); the CanUndo field keeps its
        // default of false.
        data.HasUsedUndo = !GameManager.Instance.CanUndo();
        data.Score = ScoreManager.Score;
        data.GameBoard = new int[gameBoard.GetUpperBound(0) + 1, gameBoard.GetUpperBound(1) + 1];
        for(int i = 0; i <= gameBoard.GetUpperBound(0); ++i)
        {
            for(int j = 0; j <= gameBoard.GetUpperBound(1); ++j)
            {
                var block = gameBoard[i, j];
                if(block != null)
                {
                    data.GameBoard[i, j] = block.BlockType;
                }
                else
                {
                    data.GameBoard[i, j] = -1;
                }
            }
        }
        var blockHolder = GameManager.Instance.blockHolder;
        data.BoxLength = blockHolder.BoxesLength;
        // Ten slots beyond the falling count leave room for holder blocks, and unused slots are
        // written as absent entries. With 3 falling blocks there are 13 slots; a holder with 4
        // blocks, 2 of them falling, plus 1 other loose block fills 5 and leaves 8 null.
        data.FallingBlocks = new FallingBlock[GameManager.Instance.Board.FallingBlocks.Count + 10];
        int current = 0;
        // Every block in the box holder grid is saved; only those also in its falling list keep
        // their box coordinates. A landed one is in the board part too, and is restored from there.
        for (int i = 0; i < blockHolder.BoxesLength; ++i)
        {
            for(int j = 0; j < blockHolder.BoxesLength; ++j)
            {
                var block = blockHolder.blocks[i, j];
                if (block == null)
                    continue;
                FallingBlock fallingBlock = new FallingBlock();
                fallingBlock.BlockType = block.BlockType;
                fallingBlock.Location = block.transform.position;
                if(GameManager.Instance.blockHolder.fallingBlocks.Contains(block))
                {
                    fallingBlock.IsInBoxHolder = true;
                    fallingBlock.boxX = i;
                    fallingBlock.boxY = j;
                }
                data.FallingBlocks[current] = fallingBlock;
                ++current;
            }
        }
        // Adds loose falling blocks that are in neither the holder's falling list, already written
        // above, nor the grid, which the board part covers.
        foreach(var block in GameManager.Instance.Board.FallingBlocks)
        {
            if (block == null)
                continue;
            if (blockHolder.fallingBlocks.Contains(block))
                continue;
            if (GameManager.Instance.Board.ContainsBlock(block))
                continue;
            var fallingBlock = new FallingBlock();
            fallingBlock.BlockType = block.BlockType;
            fallingBlock.Location = block.transform.position;
            data.FallingBlocks[current] = fallingBlock;
            
            ++current;
        }
        WriteSavedGame(file, data);
        file.Close();
        IsSaving = false;
    }

    public static SavedGame Load()
    {
        Debug.Log("Load");
        IsLoading = true;
        var location = Application.persistentDataPath + "/SavedGame.dat";
        if(File.Exists(location))
        {
            var file = File.Open(location, FileMode.Open);
            SavedGame data;
            // Any read failure, such as a truncated file or a failed size check in ReadSavedGame,
            // yields null, and the file is closed either way.
            try
            {
                data = ReadSavedGame(file);
            }
            catch (System.Exception)
            {
                data = null;
            }
            file.Close();
            IsLoading = false;
            return data;
        }
        IsLoading = false;
        return null;
    }

    private static void WriteSavedGame(Stream stream, SavedGame data)
    {
        // This field order is the file format and must match ReadSavedGame: score, two undo flags,
        // width, height, the cells column by column, the entry count, each entry with its fields,
        // then BoxLength.
        var writer = new BinaryWriter(stream);
        writer.Write(data.Score);
        writer.Write(data.CanUndo);
        writer.Write(data.HasUsedUndo);
        int width = data.GameBoard.GetLength(0);
        int height = data.GameBoard.GetLength(1);
        writer.Write(width);
        writer.Write(height);
        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                writer.Write(data.GameBoard[i, j]);
            }
        }
        writer.Write(data.FallingBlocks.Length);
        foreach (var block in data.FallingBlocks)
        {
            // A null slot is written as a single false byte, so the reader keeps the same slot
            // indexes.
            writer.Write(block != null);
            if (block == null)
                continue;
            writer.Write(block.BlockType);
            writer.Write(block.boxX);
            writer.Write(block.boxY);
            writer.Write(block.IsInBoxHolder);
            var location = block.Location;
            writer.Write(location.x);
            writer.Write(location.y);
        }
        writer.Write(data.BoxLength);
        // The writer is flushed but not disposed, which leaves the stream open for Save to close.
        writer.Flush();
    }

    private static SavedGame ReadSavedGame(Stream stream)
    {
        var reader = new BinaryReader(stream);
        var data = new SavedGame();
        data.Score = reader.ReadInt32();
        data.CanUndo = reader.ReadBoolean();
        data.HasUsedUndo = reader.ReadBoolean();
        int width = reader.ReadInt32();
        int height = reader.ReadInt32();
        // Each cell takes 4 bytes, so a board bigger than the whole file is rejected, and the long
        // cast keeps the product from overflowing; a 10 by 20 board needs 800 bytes.
        if (width < 0 || height < 0 || (long)width * height * 4 > stream.Length)
            throw new InvalidDataException("Invalid board size");
        data.GameBoard = new int[width, height];
        for (int i = 0; i < width; ++i)
        {
            for (int j = 0; j < height; ++j)
            {
                data.GameBoard[i, j] = reader.ReadInt32();
            }
        }
        int count = reader.ReadInt32();
        // Each entry needs at least its one-byte flag, so a count above the file length cannot be
        // valid.
        if (count < 0 || count > stream.Length)
            throw new InvalidDataException("Invalid block count");
        data.FallingBlocks = new FallingBlock[count];
        for (int i = 0; i < count; ++i)
        {
            if (!reader.ReadBoolean())
                continue;
            var block = new FallingBlock();
            block.BlockType = reader.ReadInt32();
            block.boxX = reader.ReadInt32();
            block.boxY = reader.ReadInt32();
            block.IsInBoxHolder = reader.ReadBoolean();
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            block.Location = new Vector2(x, y);
            data.FallingBlocks[i] = block;
        }
        data.BoxLength = reader.ReadInt32();
        return data;
    }

    public static void DeleteGameData()
    {
        var location = Application.persistentDataPath + "/SavedGame.dat";
        if (File.Exists(location))
        {
            File.Delete(location);
        }
    }

    public static GameBoard CreateBoardFromSavedGame(SavedGame game)
    {
        Debug.Log("Creating board from saved game");
        IsLoading = true;
        ScoreManager.SetScore(game.Score);
        GameManager.Instance.SetCanUndo(!game.HasUsedUndo);
        var board = new GameBoard();
        for(int i = 0; i <= game.GameBoard.GetUpperBound(0); ++i)
        {
            for(int j = 0; j <= game.GameBoard.GetUpperBound(1); ++j)
            {
                var type = game.GameBoard[i, j];
                if(type != -1)
                {
                    // A cell maps to world ((i - 4) / 2 - .25, (j - 6) / 2 - .25), so cell (0, 0)
                    // sits at (-2.25, -3.25).
                    var block = board.CreateBlock(new Vector3((i - 4)/2f - .25f, (j - 6)/ 2f - .25f));
                    block.SetBlockType(type);
                    block.StopFalling();
                    // CreateBlock put the block on the falling list, and SetBlock moves it from
                    // there into its cell.
                    board.SetBlock(block, i, j);
                }
            }
        }
        var boxHolder = GameManager.Instance.blockHolder;
        // Integer division gives the middle index: 5 gives 2, and 4 also gives 2.
        var center = game.BoxLength / 2;
        boxHolder.BoxesLength = game.BoxLength;
        // The holder grids are replaced, so the saved box length must cover every stored boxX and
        // boxY.
        boxHolder.blocks = new BlockScript[game.BoxLength, game.BoxLength];
        boxHolder.blockImage = new BlockScript[game.BoxLength, game.BoxLength];
        foreach(FallingBlock block in game.FallingBlocks)
        {
            if (block == null)
                continue;
            // A landed holder block is the settled block at its place; it is not made twice.
            BlockScript script = null;
            // Matching uses exact Vector2 equality of the saved and current positions, after the
            // cast drops z; when several blocks match, the last one wins.
            if (block.IsInBoxHolder)
                foreach (var settled in board.Board)
                    if (settled != null && block.Location.Equals((Vector2)settled.transform.position))
                        script = settled;
            if (script == null)
            {
                // CreateBlock puts the new block on the falling list.
                script = board.CreateBlock(block.Location);
                // A loose block, or a holder block with no matching settled block, is rebuilt as
                // falling at its saved location.
                script.StartFalling();
                script.SetBlockType(block.BlockType);
            }
            if (block.IsInBoxHolder)
            {
                GameManager.Instance.dropping = true;
                boxHolder.fallingBlocks.Add(script);
                boxHolder.blocks[block.boxX, block.boxY] = script;
                boxHolder.blockImage[block.boxX, block.boxY] = script;
                // The block saved at the middle holder cell becomes the centre box.
                if(block.boxX == center && block.boxY == center)
                {
                    boxHolder.centerBox = script;
                }
            }
        }
        // UpdateLimits runs once, after the holder grids are filled.
        boxHolder.UpdateLimits();
        IsLoading = false;
        Debug.Log("Finished loading board from saved game");
        return board;
    }
}
