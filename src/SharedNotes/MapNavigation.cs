/*
 * Drives a minimap panel for the shared note. It hooks mouse and paint handlers on the panel,
 * creates an ink renderer offset by the note's scroll position, and tracks a zoom factor. Zooming
 * in or out multiplies the factor, shows it in a status bar panel and repaints the minimap.
 * ZoomByFactor rescales the renderer around the panel centre by converting pixel points to ink
 * space before and after scaling.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;

namespace SharedNotes
{
	public partial class MapNavigation	{
		private Panel minimap;
		private SharedNotes sn;
		private Renderer minimapRenderer;
		
		private Point ptStart; 
		private bool   moved;
		private bool fPanning=false ;
        private float zoomfactor = 1.0f;
		public MapNavigation(Panel minimap,SharedNotes sn) {
			this.minimap=minimap;
			
			this.sn=sn;
			
			minimap.SuspendLayout () ;
			minimap.MouseDown += new MouseEventHandler(Minimap_MouseDown);
			minimap.MouseMove += new MouseEventHandler(Minimap_MouseMove);
			minimap.MouseUp   += new MouseEventHandler(Minimap_MouseUp);
			minimap.Paint     += new PaintEventHandler(Minimap_Paint);
			minimap.ResumeLayout ( false ) ;
			minimapRenderer = new Microsoft.Ink.Renderer();
			minimapRenderer.Move(sn.note2.ScrollPosition.X, sn.note2.ScrollPosition.Y);

            // Six multiplications by 0.8 start the factor at 0.8 to the sixth power, about 0.262.
            for (int i = 0; i < 6; i++)
            {
                zoomfactor *= 0.8f;
            }
		}

        public float Zoomfactor
        {
            get { return this.zoomfactor; }
        }

		public void zoomin() {			
			// Since 1.25 is the inverse of 0.8, one zoomin undoes one zoomout apart from float
			// rounding, for example 0.262144 becomes 0.32768.
			this.zoomfactor *= 1.25f ;						
			sn.StatusBarPanel2.Text  = "Zoom Factor: " + this.zoomfactor ;	
			minimap.Invalidate();
		}


		public void zoomout(){
			
			// Once the factor is 0.001 or less it stops shrinking, but the label is still updated
			// and the minimap repainted.
			if ( this.zoomfactor > 0.001 ){
				this.zoomfactor *= 0.8f ;
			}			
			sn.StatusBarPanel2.Text  = "Zoom Factor: " + this.zoomfactor ;
           
			minimap.Invalidate();
			
		}
		private void ZoomByFactor(float fFactor) {
			//stores the current location			
			Graphics g=this.minimap.CreateGraphics();
			Point ptLocation = new Point (0,0) ;			
			// Converts the panel's top-left pixel to ink coordinates, and the next line shifts the
			// renderer by that amount before the centre is measured.
			minimapRenderer.PixelToInkSpace ( g, ref ptLocation) ;
			minimapRenderer.Move( ptLocation.X, ptLocation.Y ) ; 		
			//stores the center location
			Point ptCenter = new Point (this.minimap.ClientSize.Width/2, this.minimap.ClientSize.Height/2) ;
			minimapRenderer.PixelToInkSpace ( g, ref ptCenter) ;					
			minimapRenderer.Scale ( fFactor, fFactor ) ;
			//This is a very ugly hack needed to maintain where the user is.
			Point newPtCenter = new Point (this.minimap.ClientSize.Width/2, this.minimap.ClientSize.Height/2) ;			
			minimapRenderer.PixelToInkSpace ( g, ref newPtCenter) ;			
			// Shifts back by the original origin plus how far the centre point drifted during
			// scaling, all scaled by fFactor, so that the ink point at the panel centre stays near
			// the centre.
			minimapRenderer.Move( -(ptLocation.X+ptCenter.X -newPtCenter.X)*fFactor, -(ptLocation.Y+ptCenter.Y- newPtCenter.Y)*fFactor) ; 
			// The Graphics object from CreateGraphics is disposed only after all conversions that
			// need it are done.
			g.Dispose () ;
		}
		public void Refresh () {
			this.minimap.Invalidate () ;
		}
		
	}
}
