using System;
using System.Linq;
using System.Text;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace PhotoDistorter
{
	class LayerSaver
	{
		/// <summary>
		/// Image Layer wird hier anhand seiner Deformation berechnet und in eine Datei gespeichert.
		/// </summary>
		//-----------------------------------------------------------
		//______________ privater Teil: rendert das Distortable in einen Offscreen-FBO
		//-----------------------------------------------------------
		#region rendering a Image Layer in OffScreen Framebuffer (FBO), save to File
		//----------------------------------------------------------------------	
		// _______________ mehrere Bildausschnitte erzeigen durch Tile Rendering
		// denn: Hardwarelimits der Grafikchip bestimmen je nach Hersteller übliche Texturgrößen,
		// alles muß auf 1024x1024 Pixel Texturen ausgedehnt werden. Das geht mit OpenTK schwierig
		// bzw sehr umständlich.
		// -->also importiere ich das Image Layer ausschnittweise auf maximal 1024x1024 Pixel Texturen
		// d.h. man rendert mehrere Bildausschnitte am Stück, baut sie im Arbeitsspeicher zusammen
		// und speichert es auf die Festplatte
		//----------------------------------------------------------------------
		private const int MaxTextureSize = 1024;
		private uint ColorTexture;		// render into this texture
		private uint DepthTexture;		// and get Depth info from this texture
		private uint FBOHandle; // framebuffer
		
		public LayerSaver()
		{
			FBOHandle = 0;	

			DepthTexture = 0;
			ColorTexture = 0;
		}
		
		// Coordinate Transformation -Distorable to Raster
		// parameters: Viewport_Display_Info
		//saves image layer as png in file save_path
		public void saveImageLayer(string save_path, GLControl _gl_control, ImageLayer _image_layer, int _shader_program, int _x_min, int _y_min, int _x_max, int _y_max, int spline_smooth_faktor, string _save_file_format)
		{
			// Rendering relies on the EXT framebuffer object calls below; without the extension
			// the method returns before any GL state is changed.
			if (!GL.GetString(StringName.Extensions).Contains("EXT_framebuffer_object"))
			{
				MessageBox.Show("Your video card does not support Framebuffer Objects. Please update your drivers.", "FBOs not supported", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}

			GL.Enable(EnableCap.DepthTest);	// enable Depth Test
			GL.ClearDepth(1.0);     
			GL.DepthFunc(DepthFunction.Lequal);

			GL.Disable(EnableCap.CullFace);
			GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

			//---------- Color texture -> rendering in this texture
			// 
			GL.GenTextures(1, out ColorTexture);
			GL.BindTexture(TextureTarget.Texture2D, ColorTexture);
			// Both attachments are allocated at the full 1024x1024 even for a smaller last tile;
			// the viewport limits drawing to the tile area and ReadPixels reads only that corner.
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba8, MaxTextureSize, MaxTextureSize, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			//-------- Depth texture -> rendering in this texture
			// we need to stores depth values for correct hidden line removing
			//
			GL.GenTextures(1, out DepthTexture);
			GL.BindTexture(TextureTarget.Texture2D, DepthTexture);
			// The depth attachment must have the same size as the colour attachment or the
			// framebuffer reports incomplete dimensions.
			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.DepthComponent24, MaxTextureSize, MaxTextureSize, 0, OpenTK.Graphics.OpenGL.PixelFormat.DepthComponent, PixelType.UnsignedInt, IntPtr.Zero);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			// -------------------- Frame Buffer handler
			// Create framebuffer for rendering
			//
			GL.Ext.GenFramebuffers(1, out FBOHandle);
			// Binding this framebuffer redirects all following drawing off screen until it is
			// unbound at the end of the method.
			GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, FBOHandle);
			GL.Ext.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.ColorAttachment0Ext, TextureTarget.Texture2D, ColorTexture, 0);
			GL.Ext.FramebufferTexture2D(FramebufferTarget.FramebufferExt, FramebufferAttachment.DepthAttachmentExt, TextureTarget.Texture2D, DepthTexture, 0);
			// ------------------- Check errors and capabilities --------------------
			FramebufferErrorCode status = GL.Ext.CheckFramebufferStatus(FramebufferTarget.FramebufferExt);
			// The status is only logged; rendering continues even if the framebuffer is
			// incomplete.
			switch (status)
			{
				case FramebufferErrorCode.FramebufferCompleteExt:
					Console.WriteLine("FBO: The framebuffer is complete and valid for rendering.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteAttachmentExt:
					Console.WriteLine("FBO: One or more attachment points are not framebuffer attachment complete. This could mean there’s no texture attached or the format isn’t renderable. For color textures this means the base format must be RGB or RGBA and for depth textures it must be a DEPTH_COMPONENT format. Other causes of this error are that the width or height is zero or the z-offset is out of range in case of render to volume.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteMissingAttachmentExt:
					Console.WriteLine("FBO: There are no attachments.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteDimensionsExt:
					Console.WriteLine("FBO: Attachments are of different size. All attachments must have the same width and height.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteFormatsExt:
					Console.WriteLine("FBO: The color attachments have different format. All color attachments must have the same format.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteDrawBufferExt:
					Console.WriteLine("FBO: An attachment point referenced by GL.DrawBuffers() doesn’t have an attachment.");
					break;
				case FramebufferErrorCode.FramebufferIncompleteReadBufferExt:
					Console.WriteLine("FBO: The attachment point referenced by GL.ReadBuffers() doesn’t have an attachment.");
					break;
				case FramebufferErrorCode.FramebufferUnsupportedExt:
					Console.WriteLine("FBO: This particular FBO configuration is not supported by the implementation.");
					break;
				default:
					Console.WriteLine("FBO: Status unknown. (yes, this is really bad.)");
					break;

			}

			// -----------------
			// Capabilities
			// -----------------
			int[] capabilities = new int[6];
			GL.GetInteger(GetPName.MaxColorAttachmentsExt, out capabilities[0]);
			GL.GetInteger(GetPName.AuxBuffers, out capabilities[1]);
			GL.GetInteger(GetPName.MaxDrawBuffers, out capabilities[2]);
			GL.GetInteger(GetPName.Stereo, out capabilities[3]);
			GL.GetInteger(GetPName.Samples, out capabilities[4]);
			GL.GetInteger(GetPName.Doublebuffer, out capabilities[5]);
			Console.WriteLine("max. ColorBuffers: " + capabilities[0]
							+ " max. AuxBuffers: " + capabilities[1]
							+ " max. DrawBuffers: " + capabilities[2]
							+ "\nStereo: " + capabilities[3]
							+ " Samples: " + capabilities[4]
							+ " DoubleBuffer: " + capabilities[5]);
			Console.WriteLine("Last GL Error: " + GL.GetError());

			// keep the old view
			GL.PushAttrib(AttribMask.ViewportBit);
			try
			{
			
				//------------------------------------------
				//-------- calc Tiles
				int x_ausgabe = _x_max - _x_min;
				int y_ausgabe = _y_max - _y_min;

				int tile_width = MaxTextureSize; 
				int tile_height = MaxTextureSize;

			
				int xshift = _x_min;
				int yshift = _y_min;

				// generate Bitmap to save as File
				Bitmap b = new Bitmap(x_ausgabe, y_ausgabe, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(b);

				// image is made of tiles of size up to 1024x1024
				int ausgabe_x_tile_count = x_ausgabe / MaxTextureSize; // how many tiles full 1024x1024 needed
				int ausgabe_y_tile_count = y_ausgabe / MaxTextureSize; // how many tiles full 1024x1024 needed

				int ausgabe_x_lastwidth = x_ausgabe % MaxTextureSize; // width in pixels of the last vertical tile
				int ausgabe_y_lastheight = y_ausgabe % MaxTextureSize; // height in pixels of the last horizontal tile
				// I add +1 even if no partial tile is needed, because of ceiling of division for full tiles
				for (int ausgabe_x_i = 0; ausgabe_x_i < ausgabe_x_tile_count+1; ausgabe_x_i++) // go through x axis of ausgabe
				{
					for (int ausgabe_y_i = 0; ausgabe_y_i < ausgabe_y_tile_count+1; ausgabe_y_i++) // go through y axis of ausgabe
					{
						// determine Tile width
						if (ausgabe_x_i < ausgabe_x_tile_count) tile_width = MaxTextureSize;
						else tile_width = ausgabe_x_lastwidth;

						if (ausgabe_y_i < ausgabe_y_tile_count) tile_height = MaxTextureSize;
						else tile_height = ausgabe_y_lastheight;

						// no partial tile left over
						if (tile_width == 0 || tile_height == 0) continue;

						// The tile's origin in layer coordinates; it becomes the camera position, so
						// each pass renders a different 1024-pixel window of the same layer.
						xshift = _x_min + ausgabe_x_i * MaxTextureSize;
						yshift = _y_min + ausgabe_y_i * MaxTextureSize;

	
					// Tile of Size up to 1024x1024 
					// Rendering into a off Screen Fram Buffer 
					// ----------------------------------------------------- Rendering Process:
					// Set the size of the frame buffer
					// Setup the projection Matrix
					// Clear the frame buffer
					// Render Tile
					// -----------------------------------------------------
					GL.MatrixMode(MatrixMode.Projection);
					GL.LoadIdentity();
					// stretch the Ortho Matrix, render with the higher resolution
					GL.Ortho(0, tile_width, 0, tile_height, -1, 1);	
					GL.Viewport(0, 0, tile_width, tile_height);
					// clear the frame buffer
					GL.ClearColor(Color.Transparent);
					GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
	                #region Viewport Display Info für die Anzeige des Bildes
	                // Viewport Display Info für die Anzeige des Bildes

	                Viewport_Display_Info viewport = default(Viewport_Display_Info);
	                viewport.camera_position = new VecF2D(xshift, yshift);
	                viewport.viewport_size = new VecF2D(tile_width, tile_height);
	                // Zoom must stay exactly 1 so one layer unit maps to one output pixel and adjacent
	                // tiles meet without gaps or overlap.
	                viewport.zoom_factor = 1.0f; // no zoom avoids rounding errors: xshift and yshift need to be integer
	                #endregion

					GL.UseProgram(_shader_program);
					GL.Uniform1(GL.GetUniformLocation(_shader_program, "aktiv"), 1);
					GL.Uniform1(GL.GetUniformLocation(_shader_program, "selected"), -1); // nothing is selected

					// - temporary store of alpha
					// - change alpha
					// - restore alpha
					float temp_alpha = _image_layer.alpha;
					_image_layer.alpha = 1.0f;
						// draw the Image and its lines into the FBO
						_image_layer.renderImageLayer(_shader_program, viewport, false, spline_smooth_faktor);
					_image_layer.alpha = temp_alpha;
					// draw the FBO as Bitmap
					Bitmap bmp = new Bitmap(tile_width, tile_height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					BitmapData bdt = bmp.LockBits(new System.Drawing.Rectangle(0, 0, tile_width, tile_height), ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					IntPtr ptr = bdt.Scan0;
					// Bgra with unsigned bytes matches the memory layout of Format32bppArgb, so the
					// pixels land directly in the locked bitmap; the read size must equal the locked
					// rectangle.
					GL.ReadPixels(0, 0, bmp.Width, bmp.Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, ptr);
					bmp.UnlockBits(bdt);
					// der Dmapf ist auf dem Kopf und spiegelverkehrt. deswegen drehen/spiegeln.
					bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
					RectangleF temp = new RectangleF(0, 0, bmp.Width, bmp.Height );
					// GL rows start at the bottom, so tile row 0 belongs at the bottom of the output
					// bitmap. Example: output height 2500, first row tile 1024 high lands at y = 2500
					// - 1024 - 0 = 1476; the partial 452 row lands at y = 2500 - 452 - 2048 = 0.
					RectangleF reg_dest = new RectangleF(ausgabe_x_i * MaxTextureSize, y_ausgabe-tile_height-ausgabe_y_i * MaxTextureSize, bmp.Width, bmp.Height);
					// bitmap in main bitmap zeichnen:
					g.DrawImage(bmp, reg_dest, temp, GraphicsUnit.Pixel);
					bmp.Dispose();
					}
				}
				// copy exif data from original file, where GDI+ can (Mono's libgdiplus refuses every item)
				for (int i = 0; i < _image_layer.bitmap.PropertyItems.Count(); i++)
					try { b.SetPropertyItem(_image_layer.bitmap.PropertyItems[i]); } catch (NotSupportedException) { }
				// The extension is appended here; save_path is expected without one. An unlisted
				// format string saves nothing.
				if (_save_file_format == "png") b.Save(save_path + ".png", ImageFormat.Png);
				else if (_save_file_format == "tiff") b.Save(save_path + ".tiff", ImageFormat.Tiff);
				else if (_save_file_format == "jpg") b.Save(save_path + ".jpg", ImageFormat.Jpeg);
				g.Dispose();
				b.Dispose();
			}
			finally
			{
				// get old Viewport back
				GL.PopAttrib();

				// unbind frame buffer, then free it and its two textures
				GL.Ext.BindFramebuffer(FramebufferTarget.FramebufferExt, 0);
				GL.Ext.DeleteFramebuffers(1, ref FBOHandle);
				GL.DeleteTextures(1, ref ColorTexture);
				GL.DeleteTextures(1, ref DepthTexture);
				GL.ClearColor(Color.Red);
				GL.Enable(EnableCap.Texture2D);
			}
		}
		#endregion
	}
}
