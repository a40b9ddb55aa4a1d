using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Color = System.Windows.Media.Color;

using ValneVio.WPF;
using ValneVio.SystemUtils;

namespace ValneVio.Performance
{
    /// <summary>
    /// Representa métodos de ayuda para guardar en cache la versión pequeña/preview de las imagenes.
    /// </summary>
    public class CachePreview
    {

        #region Definiciones

        /// <summary>
        /// Representa una definición con las propiedades necesarias para mostrar preview de un grupo
        /// </summary>
        public interface Group
        {
            int ItemsCount { get; }
        }

        /// <summary>
        /// Representa un ítem con las propidades necesarias para mostrar preview de este.
        /// </summary>
        public interface Item
        {
            BitmapSource PreviewImage(int width, int height);
        }

        /// <summary>
        /// Representa la estructura de datos para guardar los grupos e ítems con sus atributos a preview.
        /// </summary>
        public interface Storage
        {
            ItemOfGroup[] GetAllItemsForPreview();
        }

        #endregion

        #region Clases definidas para el uso de cache

        /// <summary>
        /// Contiene información relacionada a un item y su información del grupo para mostrar el preview.
        /// </summary>
        public class ItemOfGroup
        {
            private string _groupName;
            private string _itemName;
            private int _groupIndex;
            private int _itemIndex;
            private Group _group;
            private Item _item;
            private BitmapSource _preview;

            /// <summary>
            /// Crea una nueva instancia
            /// </summary>
            public ItemOfGroup()
            {
                GroupName = string.Empty;
                ItemName = string.Empty;
                GroupIndex = -1;
                ItemIndex = -1;
                Group = null;
                Item = null;
                Preview = null;
            }

            /// <summary>
            /// Obtiene o establece el nombre del grupo
            /// </summary>
            public string GroupName
            {
                get { return _groupName; }
                set { _groupName = value; }
            }

            /// <summary>
            /// Obtiene o establece el nombre del ítem
            /// </summary>
            public string ItemName
            {
                get { return _itemName; }
                set { _itemName = value; }
            }

            /// <summary>
            /// Obtiene o establece el indice del grupo en el que se encuentra el ítem
            /// </summary>
            public int GroupIndex
            {
                get { return _groupIndex; }
                set { _groupIndex = value; }
            }

            /// <summary>
            /// Obtiene o establece el indice del item dentro de su grupo
            /// </summary>
            public int ItemIndex
            {
                get { return _itemIndex; }
                set { _itemIndex = value; }
            }

            /// <summary>
            /// Obtiene o establece el grupo en el que se encuentra el ítem
            /// </summary>
            public Group Group
            {
                get { return _group; }
                set { _group = value; }
            }

            /// <summary>
            /// Obtiene o establece el ítem a agregar la información
            /// </summary>
            public Item Item
            {
                get { return _item; }
                set { _item = value; }
            }

            /// <summary>
            /// Obtiene o establece el preview para el ítem seleccionado
            /// </summary>
            public BitmapSource Preview
            {
                get { return _preview; }
                set { _preview = value; }
            }

            /// <summary>
            /// Genera el preview del ítem en los tamaños específicados
            /// </summary>
            /// <param name="width">Longitud de ancho del preview</param>
            /// <param name="height">Longitud de alto del preview</param>
            public void GeneratePreview(int width, int height)
            {
                Preview = Item.PreviewImage(width, height);
            }
        }

        /// <summary>
        /// Proporciona métodos para guardar en cache el preview de los objetos en una estructura estilo imagen.
        /// </summary>
        public class Manager<GroupType, ItemType>
            where GroupType : Group
            where ItemType : class, Item
        {
            #region Atributos estáticos

            private static bool _useCache = true;
            private static ItemOfGroup[] _editingItems = null;
            private static Bitmap _cache = null;

            /// <summary>
            /// Changing any layout value changes the image size and the strip, which makes every
            /// saved cache stale.
            /// </summary>
            private static int _countPerRow = 5;

            private static Font _textFont = new Font("Arial", 8);
            private static SolidBrush _textBrush = new SolidBrush(System.Drawing.Color.White);
            private static System.Drawing.Color _backgroundColor = System.Drawing.Color.Black;

            //tamaño del texto
            private static int _textSize = 15;

            //espacio entre cada objeto en un grupo, así como el inicio y final de los objetos
            private static int _spaceSize = 10;

            // reiniciar la memoria interna para mejorar el rendimiento
            private static int _restartMemory = 0;

            private static int PREVIEW_WIDTH = 100;
            private static int PREVIEW_HEIGHT = 100;

            private static string _dirPath = string.Empty;
            private static Storage _storage = null;

            #endregion

            #region Métodos estáticos para guardar en cache

            /// <summary>
            /// Inicializa la clase con los valores necesarios.
            /// </summary>
            /// <param name="previewWidth">Ancho del preview.</param>
            /// <param name="previewHeight">Alto del preview.</param>
            /// <param name="dirPath">Ruta del directorio donde están los archivos, por ejemplo: "D:\xdx\ddd\"</param>
            /// <param name="storage">Almacén de donde se sacará la información para generar el preview</param>
            /// <param name="useCache">Especifica el uso del cache</param>
            public static void Init(int previewWidth, int previewHeight, string dirPath, Storage storage, bool useCache = true)
            {
                PREVIEW_WIDTH = previewWidth;
                PREVIEW_HEIGHT = previewHeight;

                _dirPath = dirPath;
                _storage = storage;

                _useCache = useCache;
            }

            /// <summary>
            /// Carga la imagen de preview que se encuentra escondida en "file0". Si la imagen no existe o es inválida
            /// hace un optimización y oculta la imagen dentro de file0.
            /// </summary>
            public static void LoadPreviewsFromBackup()
            {
                if (!_useCache)
                    return;  

                if (GetFile0Path() == string.Empty)
                    return;

                // A missing or unreadable backup deletes both files, so that
                // SaveIfIsNotSaved finds neither file and rebuilds both.
                BitmapSource fileImage = WPFUtils.ReadFromFile(GetFile0Path());
                if (fileImage == null)
                {
                    _cache = null;

                    File.Delete(GetFile1Path());
                    File.Delete(GetFile0Path());

                    // SaveIfIsNotSaved sets _cache to null, so the image is read back from the
                    // freshly written file1.
                    SaveIfIsNotSaved();

                    if (_cache == null)
                    {
                        _cache = WPFUtils.BitmapFromBitmapSource(WPFUtils.ReadFromFile(GetFile1Path()));
                    }
                    return;
                }

                _cache = WPFUtils.BitmapFromBitmapSource(fileImage);

                // A valid backup is copied to file1 so that later reads and edits work on the
                // working copy.
                WPFUtils.WriteToFile(GetFile1Path(), fileImage);
            }

            /// <summary>
            /// Guarda los previews que están dentro del cache en el disco
            /// </summary>
            public static void SavePreviewsToBackup(bool removeTempFile=true)
            {
                if (!_useCache)
                    return;  

                if (GetFile1Path() == string.Empty || GetFile0Path() == string.Empty)
                    return;

                // Dropped so that no in-memory image outlives what is about to be written.
                _cache = null;

                BitmapSource fileImage = WPFUtils.ReadFromFile(GetFile1Path());

                // If there is no working copy, it is built from storage first so there is
                // something to back up.
                if (fileImage == null)
                {
                    SaveAllPreviews();
                    fileImage = WPFUtils.ReadFromFile(GetFile1Path());
                }

                if (removeTempFile)
                {
                    // Passing false keeps file1, which SaveIfIsNotSaved relies on after a full
                    // rebuild.
                    File.Delete(GetFile1Path());
                }

                WPFUtils.WriteToFile(GetFile0Path(), fileImage);
            }

            /// <summary>
            /// Obtiene el preview de un ítem especificado.
            /// </summary>
            /// <param name="item">Ítem a buscar.</param>
            /// <returns>Preview del ítem seleccionado</returns>
            public static BitmapSource GetPreview(ItemType item)
            {
                if (!_useCache)
                    return GetGeneratedPreview(item);  

                if (GetFile1Path() == string.Empty)
                    return GetGeneratedPreview(item);

                ItemOfGroup[] items = null;

                // All reads of the storage list are done under a lock on the storage object.
                lock (_storage)
                {
                    items = _storage.GetAllItemsForPreview();
                }

                int index = GetIndexOf(items, item);

                // Items not in storage have no tile, so their preview is generated directly.
                if (index == -1)
                    return GetGeneratedPreview(item);

                if (_cache == null)
                {
                    BitmapSource b = WPFUtils.ReadFromFile(GetFile1Path());
                    if (b != null)
                        _cache = WPFUtils.BitmapFromBitmapSource(b);
                }

                if (_cache == null)
                    return GetGeneratedPreview(item);

                // A stale image falls back to direct generation, and IsCorrectCache may delete the
                // files along the way.
                if (!IsCorrectCache(_cache, items))
                    return GetGeneratedPreview(item);

                Point position = GetPositionOf(items, index);
                // Each tile is exactly PREVIEW_WIDTH by PREVIEW_HEIGHT, starting at the item's
                // top-left position.
                BitmapSource preview = WPFUtils.CreateBitmapSourceFromBitmap(GetSubImage(_cache, position.X, position.Y, PREVIEW_WIDTH, PREVIEW_HEIGHT));

                RestartMemory();

                return preview;
            }

            /// <summary>
            /// Obtiene el preview de un ítem, este método genera el preview del item sin cache.
            /// </summary>
            /// <param name="item">Ítem a generar el preview.</param>
            /// <returns>Preview generado.</returns>
            public static BitmapSource GetGeneratedPreview(ItemType item)
            {
                ItemOfGroup generatedItem = new ItemOfGroup()
                {
                    Item = item
                };

                generatedItem.GeneratePreview(PREVIEW_WIDTH, PREVIEW_HEIGHT);

                return generatedItem.Preview;
            }

            /// <summary>
            /// Forza a crear el archivo que guarda en cache la imágen de los previews, desde la sincronización del "Storage".
            /// </summary>
            public static void SaveAllPreviews()
            {
                if (!_useCache)                
                    return;           

                if (GetFile1Path() == string.Empty)
                    return;

                _cache = null;

                lock (_storage)
                {
                    SaveChangesOn(_storage.GetAllItemsForPreview());
                }
            }


            /// debería de llamarse antes de alterar el "Storage" de la clase.
            /// Guarda en un buffer la estructura del "Storage"
            public static void BeginEditing()
            {
                lock (_storage)
                {
                    _editingItems = _storage.GetAllItemsForPreview();
                }
            }

            /// <summary>
            /// Actualiza el preview de un ítem específico, es usado para ambos tipos de cache: en disco y en memoria.
            /// </summary>
            /// <param name="item">Ítem a actualizar</param>
            public static void EndEditing(ItemType item)
            {
                if (!_useCache)
                    return;   

                // Drops the in-memory image so that the next GetPreview reads the updated file.
                _cache = null;

                UpdateItemChanged(item);               
            }

            /// <summary>
            /// Registra los cambios que hay en el almacén con el anterior que fue guardado para actualizar lo necesario.
            /// </summary>
            public static void EndEditing()
            {
                if (!_useCache)
                    return;   

                if (GetFile1Path() == string.Empty)
                    return;

                if (_editingItems == null)
                    return;

                ItemOfGroup[] newItems = null;

                lock (_storage)
                {
                    newItems = _storage.GetAllItemsForPreview();
                }

                _cache = null;

                BitmapSource oldCacheSource = WPFUtils.ReadFromFile(GetFile1Path());

                // No se guardó el cache
                if (oldCacheSource == null)
                {
                    SaveChangesOn(newItems);
                    return;
                }

                Bitmap oldCache = WPFUtils.BitmapFromBitmapSource(oldCacheSource);

                // El cache no corresponde al almacén anterior, se actualiza desde 0
                Size sizeOfCache = GetSizeOf(_editingItems);

                // Tiles can only be cut at the right places if the image was built for the item
                // list saved by BeginEditing. If it wasn't, everything is rebuilt from the new
                // list.
                if (oldCache.Width != sizeOfCache.Width || oldCache.Height != sizeOfCache.Height)
                {
                    SaveChangesOn(newItems);
                    return;
                }

                // The step total is the number of old tiles cut plus the number of new tiles
                // drawn.
                LoadingInProgress.Begin(_editingItems.Length + newItems.Length);

                // Holds one preview per old item, in the old order. The merge below edits this
                // list until its order matches newItems, index for index.
                List<BitmapSource> subnails = new List<BitmapSource>();

                // Every old tile is cut out of the cached image, so unchanged items are never
                // regenerated.
                for (int e = 0; e < _editingItems.Length; e++)
                {
                    Point position = GetPositionOf(_editingItems, e);
                    BitmapSource subnail = WPFUtils.CreateBitmapSourceFromBitmap(GetSubImage(oldCache, position.X, position.Y, PREVIEW_WIDTH, PREVIEW_HEIGHT));

                    subnails.Add(subnail);

                    LoadingInProgress.NextStep();
                }

                int n = 0;
                // A two-pointer walk where e runs over the old items and n over the new ones. Old
                // items that were dropped are removed from the list and new items that were added
                // are inserted, so that subnails[n] ends up belonging to newItems[n].
                for (int e = 0; e < _editingItems.Length && n < newItems.Length;)
                {
                    ItemOfGroup oldItem = _editingItems[e];
                    ItemOfGroup newItem = newItems[n];

                    // Si el nuevo parece que ya no existe        
                    if (oldItem.Item != newItem.Item)
                    {
                        // Examina si sigue existiendo
                        int positionFind = -1;
                        for (int n0 = e + 1; n0 < _editingItems.Length; n0++)
                        {
                            if (_editingItems[n0].Item == newItem.Item)
                            {
                                positionFind = n0;
                                break;
                            }
                        }

                        // Si sigue existiendo
                        if (positionFind != -1)
                        {
                            for (int enter = e; enter < positionFind; enter++)
                            {
                                // Removing at index n each time drops positionFind - e entries,
                                // because the list shifts left after each removal.
                                subnails.RemoveAt(n);
                            }

                            e = positionFind;

                            oldItem = _editingItems[e];
                        }
                    }

                    // Si el viejo parece que ya no existe
                    if (oldItem.Item != newItem.Item)
                    {
                        // Examina si sigue existiendo
                        int positionFind = -1;
                        for (int n0 = n + 1; n0 < newItems.Length; n0++)
                        {
                            if (newItems[n0].Item == oldItem.Item)
                            {
                                positionFind = n0;
                                break;
                            }
                        }

                        // Si sí existe
                        if (positionFind != -1)
                        {
                            for (int enter = n; enter < positionFind; enter++)
                            {
                                // Inserted at the same index as the new item, which keeps subnails
                                // aligned with newItems.
                                subnails.Insert(enter, GetPreviewFrom(newItems[enter]));
                            }

                            n = positionFind;

                            newItem = newItems[n];
                        }
                    }

                    
                    // Neither item was found further on, so this is treated as a replacement in
                    // place and the tile is regenerated.
                    if (oldItem.Item != newItem.Item)
                    {
                        subnails[n] = GetPreviewFrom(newItems[n]);
                    }

                    e++;
                    n++;
                }

                // New items appended after the end of the old list get fresh previews.
                for (; n < newItems.Length; n++)
                {
                    subnails.Add(GetPreviewFrom(newItems[n]));
                }

                // The layout is recomputed for the new list, so group frames and positions follow
                // any change in group sizes.
                Size sizeOfNewItems = GetSizeOf(newItems);
                Bitmap newCache = new Bitmap(sizeOfNewItems.Width, sizeOfNewItems.Height, PixelFormat.Format32bppPArgb);

                using (Graphics graphic = Graphics.FromImage(newCache))
                {
                    graphic.Clear(_backgroundColor);
                    DrawTitlesAndRanges(graphic, newItems);

                    for (int i = 0; i < newItems.Length; i++)
                    {
                        var item = newItems[i];
                        var subnail = subnails[i];

                        // Relies on subnails holding at least newItems.Length entries in new
                        // order, as the merge above produces.
                        DrawPreviewItemOn(graphic, item, subnail, GetPositionOf(newItems, i));

                        LoadingInProgress.NextStep();
                    }

                    DrawPreviewIdentifier(graphic);
                }

                BitmapSource ba = WPFUtils.CreateBitmapSourceFromBitmap(newCache);
                WPFUtils.WriteToFile(GetFile1Path(), ba);

                LoadingInProgress.End();
            }

            /// <summary>
            /// Guarda los previews para que permanezcan en el cache sin necesidad de acceder al disco, sin embargo si el cache a escribir está vacío lo crea.
            /// </summary>
            public static void SaveIfIsNotSaved()
            {
                if (!_useCache)
                    return;

                if (GetFile1Path() == string.Empty || GetFile0Path() == string.Empty)
                    return;

                _cache = null;

                bool isTempFileExists = File.Exists(GetFile1Path());
                bool isRealFileExists = File.Exists(GetFile0Path());

                // With no working copy, both files are built when there is no backup either.
                // Otherwise the working copy is restored from the backup.
                if (!isTempFileExists)
                {
                    if (!isRealFileExists)
                    {
                        // Si no existe ninguno crea el cache desde cero.
                        SaveAllPreviews();
                        SavePreviewsToBackup(false);
                    }
                    else
                    {
                        // De lo contrario crea el cache desde el archivo más reciente.
                        LoadPreviewsFromBackup();
                    }
                    return;
                }

                // Si el archivo real no existe pero el temporal sí, guarda el temporal para asegurar la sincronización.
                if (!isRealFileExists)
                {
                    SaveAllPreviews();
                    SavePreviewsToBackup(false);
                }
            }

            /// <summary>
            /// Remueve el archivo que contiene la imágen de los previews.
            /// </summary>
            public static void RemoveTempFile()
            {
                if (!_useCache)
                    return;                   

                if (GetFile1Path() == string.Empty)
                    return;

                File.Delete(GetFile1Path());
            }


            /// <summary>
            /// Limpia todos los archivos necesarios para generar los previews, esto los deja sin sincronización y obliga a que se vuelvan a crear.
            /// </summary>
            public static void Clear()
            {
                if (!_useCache)
                    return;   

                if (GetFile1Path() == string.Empty || GetFile0Path() == string.Empty)
                    return;

                // Both files are deleted, so the next SaveIfIsNotSaved or LoadPreviewsFromBackup
                // rebuilds from storage.
                File.Delete(GetFile1Path());
                File.Delete(GetFile0Path());

                _cache = null;
            }
            #endregion

            #region Métodos privados para guardar en cache
            private static void GetRealCache(out Bitmap cache)
            {
                cache = null;

                if (!_useCache)
                    return;                                

                // Leer las imagenes existentes del archivo
                BitmapSource bitmap = WPFUtils.ReadFromFile(GetFile1Path());
                if (bitmap == null)
                {
                    // Rebuilding writes file1 but leaves cache null, so the caller skips the
                    // update.
                    SaveAllPreviews();
                    return;
                }
                ItemOfGroup[] itemsSaved = null;
                lock (_storage)
                {
                    itemsSaved = _storage.GetAllItemsForPreview();
                }
                cache = WPFUtils.BitmapFromBitmapSource(bitmap);

                // Imagen en caché corrupta, generar caché
                Size sizeSaved = GetSizeOf(itemsSaved);
                // The size must match the current storage. If it doesn't, the file is rebuilt, and
                // the returned bitmap is left as it was read.
                if (cache.Width != sizeSaved.Width || cache.Height != sizeSaved.Height)
                {
                    SaveAllPreviews();
                    return;
                }
            }

            private static void SaveNewCache(Bitmap cache)
            {
                if (!_useCache)
                    return;                                

                BitmapSource newBAS = WPFUtils.CreateBitmapSourceFromBitmap(cache);
                WPFUtils.WriteToFile(GetFile1Path(), newBAS);
            }

            private static void UpdateItemChanged(ItemType item)
            {
                Bitmap cache;
                GetRealCache(out cache);

                if (cache == null)
                    return;

                UpdateItemChanged(item, ref cache);

                SaveNewCache(cache);
            }

            private static void UpdateItemChanged(ItemType item, ref Bitmap cache)
            {
                if (!_useCache)
                    return;

                ItemOfGroup[] items = null;

                lock (_storage)
                {
                    items = _storage.GetAllItemsForPreview();
                }

                int positionToChange = GetIndexOf(items, item);

                using (Graphics graphics = Graphics.FromImage(cache))
                {
                    // Passing true forces the preview to be regenerated, because the item's
                    // appearance changed. The position comes from the current storage, so the item
                    // must already be in it.
                    DrawPreviewItemOn(graphics, items[positionToChange], GetPositionOf(items, positionToChange), true);
                    // The strip is redrawn so that the updated image still passes IsCorrectCache.
                    DrawPreviewIdentifier(graphics);
                }
            }

            private static void SaveChangesOn(ItemOfGroup[] items)
            {
                if (!_useCache)
                    return;                   

                if (GetFile1Path() == string.Empty)
                    return;

                _cache = null;

                LoadingInProgress.Begin(items.Length);

                Size sizeNewImage = GetSizeOf(items);
                Bitmap newImage = new Bitmap(sizeNewImage.Width, sizeNewImage.Height, PixelFormat.Format32bppPArgb);
                using (Graphics graphic = Graphics.FromImage(newImage))
                {
                    graphic.Clear(_backgroundColor);
                    DrawTitlesAndRanges(graphic, items);

                    for (int i = 0; i < items.Length; i++)
                    {
                        ItemOfGroup item = items[i];

                        DrawPreviewItemOn(graphic, item, GetPositionOf(items, i));

                        LoadingInProgress.NextStep();
                    }

                    DrawPreviewIdentifier(graphic);
                }
                BitmapSource ba = WPFUtils.CreateBitmapSourceFromBitmap(newImage);
                WPFUtils.WriteToFile(GetFile1Path(), ba);

                LoadingInProgress.End();
            }

            private static bool IsCorrectCache(Bitmap cache, ItemOfGroup[] items)
            {
                Size sizeOfItems = GetSizeOf(items);
                // A size mismatch means the image was built for a different set of items. Clear
                // deletes both files here, so the next save rebuilds them from scratch.
                if (cache.Width != sizeOfItems.Width || cache.Height != sizeOfItems.Height)
                {
                    Clear();
                    return false;
                }

                // Even a correctly sized image is rejected when file0 is missing, so a working
                // copy without a backup is never used.
                if (!File.Exists(GetFile0Path()))
                    return false;

                int multiplier = 4;

                // Only the top 4 rows over the full width are copied out. The size check above
                // guarantees the image is at least that large.
                Bitmap identifier = GetSubImage(cache, 0, 0, sizeOfItems.Width, multiplier);
                BitmapSource aab = WPFUtils.CreateBitmapSourceFromBitmap(identifier);

                Color[,] preview = WPFUtils.BitmapToPixels(WPFUtils.CreateBitmapSourceFromBitmap(identifier));

                // romper el cache si hay diferencias.

                #region Verificación del identificador
                int colorOrderToVerify = 1;
                // Each 4x4 block across the top of the image must hold colour number n, with R = n
                // / 255 and G = n % 255. For example, block 1 is (0,1,0), block 254 is (0,254,0)
                // and block 255 is (1,0,0). Any pixel that differs clears both files and rejects
                // the cache.
                for (int x = 0, max = sizeOfItems.Width / multiplier; x < max; x++)
                {
                    Color target = new Color()
                    {
                        R = (byte)(colorOrderToVerify / 255),
                        G = (byte)(colorOrderToVerify % 255),
                        B = 0,
                        A = 255
                    };

                    for (int yi = 0; yi < multiplier; yi++)
                        for (int xi = 0; xi < multiplier; xi++)
                        {
                            Color pixel = preview[x * multiplier + xi, yi];

                            if (pixel != target)
                            {
                                Clear();
                                return false;
                            }
                        }

                    colorOrderToVerify++;
                }
                #endregion

                return true;
            }

            private static void DrawPreviewIdentifier(Graphics graphic)
            {
                int multiplier = 4;
                Size imageSize = new Size();

                lock (_storage)
                {
                    // The strip width comes from the current storage, not from the items being
                    // drawn. Callers that draw a different item list still get a strip sized to
                    // the storage.
                    imageSize = GetSizeOf(_storage.GetAllItemsForPreview());
                }

                // Unset entries keep the default Color, which is all zero and transparent.
                Color[,] pixels = new Color[imageSize.Width, multiplier];

                int colorOrder = 1;
                // With 5 previews per row at 100 pixels, the width is 2*10 + 5*100 = 520, giving
                // 130 blocks. Any columns left after Width / 4 whole blocks stay unpainted.
                for (int x = 0, max = imageSize.Width / multiplier; x < max; x++)
                {
                    Color colorToDraw = new Color()
                    {
                        R = (byte)(colorOrder / 255),
                        G = (byte)(colorOrder % 255),
                        B = 0,
                        A = 255
                    };

                    for (int g = 0; g < multiplier; g++)
                        for (int gg = 0; gg < multiplier; gg++)
                            pixels[x * multiplier + g, gg] = colorToDraw;

                    colorOrder++;
                }

                BitmapSource source = WPFUtils.PixelsToBitmapSource(pixels);

                Bitmap identifierBitmap = WPFUtils.CreateBitmapFromBitmapSource(source);

                // Drawn last so it lies over whatever was drawn at the top edge, which is where
                // IsCorrectCache looks for it.
                graphic.DrawImage(identifierBitmap, new Rectangle()
                {
                    X = 0,
                    Y = 0,
                    Width = identifierBitmap.Width,
                    Height = identifierBitmap.Height
                });
            }

            private static void DrawTitlesAndRanges(Graphics graphic, ItemOfGroup[] items)
            {
                // Each group is drawn once, at the Y of its first item in the array.
                List<Group> alreadyDrawn = new List<Group>();

                for (int i = 0; i < items.Length; i++)
                {
                    ItemOfGroup item = items[i];

                    // Test si ya fue dibujado, si no, lo dibuja
                    if (!alreadyDrawn.Contains(item.Group))
                    {
                        alreadyDrawn.Add(item.Group);

                        DrawTitleAndRangeFor(graphic, item, GetPositionOf(items, i).Y);
                    }
                }
            }

            private static void DrawTitleAndRangeFor(Graphics graphic, ItemOfGroup key, int y)
            {
                // Locks the group object while reading its count and name.
                lock (key.Group)
                {
                    // Rounds up. For example, 7 items at 5 per row gives 2 rows. The count comes
                    // from the group itself, not from the item array, so the frame height assumes
                    // the group's items are all listed.
                    int rows = (key.Group.ItemsCount + _countPerRow - 1) / _countPerRow;
                    int addH = _spaceSize + _textSize;

                    Rectangle rect = new Rectangle()
                    {
                        X = _spaceSize / 2,
                        Y = y - addH - _spaceSize,
                        Width = _spaceSize + GetX() * _countPerRow,
                        Height = _spaceSize * 2 + addH + (GetY() * rows),
                    };
                    Pen p = new Pen(System.Drawing.Brushes.White) { Width = 2 };
                    graphic.DrawRectangle(p, rect);


                    string text = GetLimitedText(key.GroupName, 50);
                    graphic.DrawString(text, _textFont, _textBrush, new System.Drawing.Point(_spaceSize + 5, y - _spaceSize - _textSize));
                }
            }

            private static void DrawPreviewItemOn(Graphics g, ItemOfGroup key, Point position)
            {
                DrawPreviewItemOn(g, key, GetPreviewFrom(key), position);
            }

            private static void DrawPreviewItemOn(Graphics g, ItemOfGroup key, Point position, bool useRealPreview)
            {
                DrawPreviewItemOn(g, key, GetPreviewFrom(key, useRealPreview), position);
            }

            private static void DrawPreviewItemOn(Graphics g, ItemOfGroup key, BitmapSource preview, Point position)
            {
                // Locks the item while its preview is converted and drawn.
                lock (key.Item)
                {
                    Bitmap drawImage = WPFUtils.CreateBitmapFromBitmapSource(preview);
                    if (drawImage != null)
                        g.DrawImage(drawImage, position);
                    // The name sits inside the tile's row, one text height above its bottom edge.
                    g.DrawString(GetLimitedText(key.ItemName, 18), _textFont, _textBrush, new System.Drawing.Point(position.X + 5, position.Y + GetY() - _textSize));
                }
            }

            /// <summary>
            /// Height per group is a header of 3*spacing + text (45 with the defaults), plus one
            /// row per started row of previews, plus a spacing of 10. One more spacing is added at
            /// the bottom. For one group of 7 with 5 per row and a row height of 115: 45 + 2*115 +
            /// 10 + 10 = 295. The width is fixed at 2*10 + 5*100 = 520.
            /// </summary>
            private static Size GetSizeOf(ItemOfGroup[] keys)
            {
                int posY = _spaceSize * 3 + _textSize;
                int addX = _spaceSize;

                int height = 0;

                for (int i = 0; i < keys.Length;)
                {
                    height += posY;

                    Group group = keys[i].Group;
                    int y = 0;
                    // Items of one group must be next to each other in the array. If a group shows
                    // up again later, it counts as a new group with its own header.
                    for (; i < keys.Length && keys[i].Group == group; i++)
                    {
                        // Adds a row each time a row is filled, at the 5th, 10th and so on. The
                        // check after the loop adds the last, partly filled row.
                        if (y % _countPerRow == _countPerRow - 1)
                        {
                            height += GetY();
                        }

                        y++;
                    }

                    if (y % _countPerRow != 0)
                    {
                        height += GetY();
                    }

                    height += addX;
                }

                return new Size() { Width = _spaceSize * 2 + _countPerRow * GetX(), Height = height + _spaceSize };
            }

            /// <summary>
            /// Must follow exactly the same walk as GetSizeOf so that tiles and frames land inside
            /// the computed size. For example, the first item is at (10, 45), and the 6th item of
            /// the first group is at (10, 45 + 115).
            /// </summary>
            private static Point GetPositionOf(ItemOfGroup[] keys, int index)
            {
                // A negative index gives the origin and is never used to read the array.
                if (index < 0)
                    return new Point() { X = 0, Y = 0 };

                int heightOffset = _spaceSize * 3 + _textSize;
                int addH = _spaceSize;

                int height = 0;
                int indexChild = 0;
                int i = 0;
                while (true)
                {
                    indexChild = 0;

                    height += heightOffset;
                    if (i == index)
                        break;

                    Group group = keys[i].Group;
                    int y = 0;
                    // Stops at the target index, so indexChild holds its column within the current
                    // row.
                    for (; i != index && keys[i].Group == group; i++)
                    {
                        if (y % _countPerRow == _countPerRow - 1)
                        {
                            height += GetY();
                            indexChild = 0;
                        }
                        else
                        {
                            indexChild++;
                        }

                        y++;
                    }

                    // The target is in the group just walked, so the position is final. Otherwise
                    // the target starts a later group and the next pass adds that group's header.
                    if (i == index && keys[i].Group == group)
                        break;

                    if (y % _countPerRow != 0)
                    {
                        height += GetY();
                        indexChild = 0;
                    }

                    height += addH;
                }

                return new Point() { X = _spaceSize + indexChild * GetX(), Y = height };
            }

        
            private static BitmapSource GetPreviewFrom(ItemOfGroup key)
            {
                return GetPreviewFrom(key, false);
            }

            private static BitmapSource GetPreviewFrom(ItemOfGroup key, bool regeneratePreview)
            {
                // Previews are cached on the ItemOfGroup and only regenerated when asked or when
                // none is stored yet.
                lock (key.Item)
                {
                    if (regeneratePreview || key.Preview == null)
                    {
                        key.GeneratePreview(PREVIEW_WIDTH, PREVIEW_HEIGHT);
                    }

                    return key.Preview;
                }
            }

            private static Bitmap GetSubImage(Bitmap image, int x, int y, int width, int height)
            {
                Rectangle cropArea = new Rectangle(x, y, width, height);
                return image.Clone(cropArea, image.PixelFormat);
            }

            private static int GetIndexOf(ItemOfGroup[] items, ItemType value)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (items[i].Item == value)
                        return i;
                }

                return -1;
            }

            private static string GetFile1Path()
            {
                // _dirPath is concatenated as given, so it needs a trailing separator.
                return _dirPath + "file1.cache";
            }

            private static string GetFile0Path()
            {
                return _dirPath + "file0.cache";
            }

            private static string GetLimitedText(string text, int limit)
            {
                // Keeps limit characters in total, including the three dots. For example, a limit
                // of 18 keeps 15 characters and then "...".
                if (text.Length > limit)
                {
                    return text.Substring(0, limit - 3) + "...";
                }
                return text;
            }

            private static void RestartMemory()
            {
                // Forces a full collection on the 1st call and then on every 100th.
                if (_restartMemory % 100 == 0)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                _restartMemory++;
            }
            private static int GetY()
            {
                return PREVIEW_HEIGHT + _textSize;
            }

            private static int GetX()
            {
                return PREVIEW_WIDTH;
            }
            #endregion
        }

        #endregion

    }
}
