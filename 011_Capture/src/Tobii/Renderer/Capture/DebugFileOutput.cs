/*
 * Writes captured frames to disk as encoded image files: one file per frame for RGB24 and two per
 * frame for NV12, one for the luma plane and one for the chroma plane. As an ITextureOutput it
 * receives readable Texture2D planes through Blit from an offscreen renderer's capture loop. The
 * target folder is created once in the constructor, and file names are built from that folder, the
 * frame id and the lowercased name of the chosen format.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

namespace Tobii.Renderer.Capture
{
    public class DebugFileOutput : ITextureOutput
    {
        public string Name => "DebugFileOutput";
      
        public string Path { get; private set; }
        public DebugFileOutputFormat FileFormat { get; private set; }

        /// <summary>
        /// The extension is the enum name lowercased, so Png gives "png". A DebugFileOutputFormat
        /// member without a matching case in Blit produces no file at all.
        /// </summary>
        private string FileFormatExtension => FileFormat.ToString().ToLower();

        /// <summary>
        /// The folder is created up front so Blit can write without checking for it. A relative
        /// path resolves against the process's working directory.
        /// </summary>
        public DebugFileOutput(string path, DebugFileOutputFormat fileFormat = DebugFileOutputFormat.Png)
        {
            this.Path = path;
            this.FileFormat = fileFormat;

            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }
        }

        /// <summary>
        /// The format decides which planes are read: RGB24 uses only the RGB plane, NV12 uses the
        /// Luma and Chroma planes. A missing key throws from the dictionary indexer, and any other
        /// format writes nothing. Encoding and writing happen synchronously inside the capture
        /// loop, so they add to each frame's time.
        /// </summary>
        public void Blit(uint frameId, IReadOnlyDictionary<OutputPlane, Texture2D> texturePlanes, Vector2Int dimensions, OutputFormat format)
        {
            switch (format)
            {
                case OutputFormat.RGB24: // All planes are merged into one RGB texture
                {
                    // For example, frame 7 with Png gives "<Path>/frame7.png". A file that already
                    // has that name is overwritten by File.WriteAllBytes.
                    var filename = Path + "/frame" + frameId.ToString() + "." + FileFormatExtension;

                    switch(FileFormat)
                    {
                        case DebugFileOutputFormat.Png:
                        {
                            File.WriteAllBytes(filename, texturePlanes[OutputPlane.RGB].EncodeToPNG());
                            break;
                        }
                        case DebugFileOutputFormat.Jpg:
                        {
                            File.WriteAllBytes(filename, texturePlanes[OutputPlane.RGB].EncodeToJPG());
                            break;
                        }
                        case DebugFileOutputFormat.Tga:
                        {
                            File.WriteAllBytes(filename, texturePlanes[OutputPlane.RGB].EncodeToTGA());
                            break;
                        }
                        case DebugFileOutputFormat.Exr:
                        {
                            File.WriteAllBytes(filename, texturePlanes[OutputPlane.RGB].EncodeToEXR());
                            break;
                        }
                    }

                    break;
                }

                // For example, frame 42 with Png under "frames" gives frames/frame42_Y.png and
                // frames/frame42_UV.png.
                case OutputFormat.NV12: // Luminance and Chrominance are separate, two textures are used
                {
                    var filenameLuma = Path + "/frame" + frameId.ToString() + "_Y." + FileFormatExtension;
                    var filenameChroma = Path + "/frame" + frameId.ToString() + "_UV." + FileFormatExtension;

                    switch(FileFormat)
                    {
                        case DebugFileOutputFormat.Png:
                        {
                            File.WriteAllBytes(filenameLuma, texturePlanes[OutputPlane.Luma].EncodeToPNG());
                            File.WriteAllBytes(filenameChroma, texturePlanes[OutputPlane.Chroma].EncodeToPNG());
                            break;
                        }
                        case DebugFileOutputFormat.Jpg:
                        {
                            File.WriteAllBytes(filenameLuma, texturePlanes[OutputPlane.Luma].EncodeToJPG());
                            File.WriteAllBytes(filenameChroma, texturePlanes[OutputPlane.Chroma].EncodeToJPG());
                            break;
                        }
                        case DebugFileOutputFormat.Tga:
                        {
                            File.WriteAllBytes(filenameLuma, texturePlanes[OutputPlane.Luma].EncodeToTGA());
                            File.WriteAllBytes(filenameChroma, texturePlanes[OutputPlane.Chroma].EncodeToTGA());
                            break;
                        }
                        case DebugFileOutputFormat.Exr:
                        {
                            File.WriteAllBytes(filenameLuma, texturePlanes[OutputPlane.Luma].EncodeToEXR());
                            File.WriteAllBytes(filenameChroma, texturePlanes[OutputPlane.Chroma].EncodeToEXR());
                            break;
                        }
                    }

                    break;
                }
            }
        }
    }
}
