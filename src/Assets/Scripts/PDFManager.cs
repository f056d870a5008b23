/*
 * Opens one of two PDFs under Application.dataPath/PDF by index; 0 and 1 follow the enum order,
 * and other indices do nothing.
 */
using UnityEngine;

public class PDFManager : MonoBehaviour
{
    public enum PDFType { Dreiecke, LineareFunktionen};

    public static string PDFFolderPath() { return Application.dataPath + "/PDF"; }

    public void showPDF(int pdfTypeInt)
    {
        if(pdfTypeInt == 0) Application.OpenURL(PDFFolderPath() + "/DreieckPDF.pdf"); 
        if (pdfTypeInt == 1) Application.OpenURL(PDFFolderPath() + "/LineareFunktionen.pdf");
    }

}
