namespace PictureUpload {
    
    
    public partial class PictureUpload {
    }
}
