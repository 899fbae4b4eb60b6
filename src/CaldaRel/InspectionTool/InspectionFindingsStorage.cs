/*
 * Holds in-memory collections for inspections: findings and geo-referenced images. Each finding
 * has a marker position, a camera pose and free-form property values. Images are keyed by
 * ImagePath, so adding an image whose path is already stored only copies its GroupId onto the
 * stored entry. An image whose GroupId is InvalidGroupId stays in Collection but is left out of
 * GetAllImages. The full Image constructor resolves a thumbnail path once and falls back to the
 * image itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaRel.Geometry;
using ZenraFen;

namespace CaldaRel.InspectionTool
{
    public class InspectionFindingsStorage
    {
        /// <summary>
        /// The property is get-only, but the list it returns can still be changed through this
        /// reference.
        /// </summary>
        public List<InspectionFinding> InspectionFindings { get; }

        public InspectionFindingsStorage()
        {
            this.InspectionFindings = new List<InspectionFinding>();
        }
    }

    public class GeoReferencedImagesStorage
    {
        /// <summary>
        /// The setter is public, so the whole list can be replaced. AddImage and GetAllImages use
        /// whichever list is current.
        /// </summary>
        public List<Image> Collection { get; set; }

        public GeoReferencedImagesStorage()
        {
            this.Collection = new List<Image>();
        }

        /// <summary>
        /// Add a single geo-referenced image to the collection
        /// </summary>
        public void AddImage(Image image)
        {
            // Paths are compared with ordinal, case-sensitive string equality, so paths that
            // differ only in case or separators are stored as separate images.
            var existingImage = Collection.FirstOrDefault(curImg => curImg.ImagePath == image.ImagePath);
            // For a duplicate path only GroupId is taken over. The stored image keeps its camera
            // pose, thumbnail, visibility and status.
            if (existingImage == null)
            {
                // The given instance is stored by reference, so later changes to it show in the
                // collection.
                this.Collection.Add(image);
                return;
            }
            // just update existing one
            existingImage.GroupId = image.GroupId;
        }

        /// <summary>
        /// Get all images which are part of existing groups of images
        /// </summary>
        public List<Image> GetAllImages()
        {
            // Builds a new list, so adding to or removing from the result leaves Collection
            // untouched.
            return Collection.Where(image => image.GroupId != Image.InvalidGroupId).ToList();
        }

        public enum ImageStatus
        {
            NotChecked,
            Good,
            NotGood
        }
        public class Image
        {
            /// <summary>
            /// This sentinel means the image belongs to no group.
            /// </summary>
            public const int InvalidGroupId = -1;

            /// <summary>
            /// Paths and camera values stay null, IsVisible is false, and ImageStatus is
            /// NotChecked, the enum's first value.
            /// </summary>
            public Image()
            {
                GroupId = InvalidGroupId;
            }

            public Image(string imageIndexFile, string imagePath, int groupId,
                VdcPoint3D cameraPosition, VdcVector3D cameraForward, VdcVector3D cameraUp)
            {
                ImageIndexFile = imageIndexFile;
                ImagePath = imagePath;
                GroupId = groupId;
                CameraPosition = cameraPosition;
                CameraForward = cameraForward;
                CameraUp = cameraUp;
                // The path is resolved only once, so a thumbnail created later is not picked up
                // unless ThumbnailPath is set.
                ThumbnailPath = GetThumbnailPath(imageIndexFile, imagePath);
                IsVisible = true;
                ImageStatus = ImageStatus.NotChecked;
            }

            public string ImageIndexFile { get; set; }

            public string ImagePath { get; set; }

            public string ThumbnailPath { get; set; }

            public VdcPoint3D CameraPosition { get; set; }

            public VdcVector3D CameraForward { get; set; }

            public VdcVector3D CameraUp { get; set; }

            public bool IsVisible { get; set; }

            public ImageStatus ImageStatus { get; set; }

            public int GroupId { get; set; }

            /// <summary>
            /// Looks for a file with the image's name in a Thumbnails folder beside the index file.
            /// For example, index data/index.txt and image img/a.jpg check data/Thumbnails/a.jpg
            /// and return it if it exists, otherwise img/a.jpg.
            /// </summary>
            private string GetThumbnailPath(string imageIndexFile, string imagePath)
            {
                try
                {
                    var fileName = Path.GetFileName(imagePath);
                    var thumbnailPath = Path.Combine(Path.GetDirectoryName(imageIndexFile), "Thumbnails", fileName);
                    return File.Exists(thumbnailPath) ? thumbnailPath : imagePath;
                }
                catch (Exception)
                {
                    // Failures such as a null or invalid index file path land here. The error is
                    // logged and the original image path is used instead.
                    Console.WriteLine($"GetThumbnailPath: failed to resolve path for {imagePath}");
                    // maybe something went wrong and thumbnail 
                    // doesn't exist - then just return the path to original image
                    return imagePath;
                }
            }
        }
    }

    public class InspectionFinding
    {
        /// <summary>
        /// Both constructors start this list empty.
        /// </summary>
        public List<object> Properties { get; set; }

        public VdcPoint3D MarkerPosition { get; set; }

        public VdcPoint3D CameraPosition { get; set; }

        public VdcVector3D CameraForward { get; set; }

        public VdcVector3D CameraUp { get; set; }

        public InspectionFinding()
        {
            this.Properties = new List<object>();
        }

        /// <summary>
        /// The given position and vector references are stored as they are, without copying.
        /// </summary>
        public InspectionFinding(VdcPoint3D markerPosition, VdcPoint3D cameraPosition,
            VdcVector3D cameraForward, VdcVector3D cameraUp)
        {
            this.Properties = new List<object>();
            MarkerPosition = markerPosition;
            CameraPosition = cameraPosition;
            CameraForward = cameraForward;
            CameraUp = cameraUp;
        }
    }
}
