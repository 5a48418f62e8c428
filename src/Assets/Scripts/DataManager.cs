/*
 * Reads a project description from an XML file under the Resources folder and fills the caller's
 * Project in place. It covers environment settings, simulation info, yarns, guide bar needle
 * counts, bars and chainlinks with their courses. Almost every value is read by attribute or child
 * position instead of by name, so the order of attributes in the file has to match these indices.
 * If the file cannot be read or parsed as XML, the method clears UIManager.CantFindFile and
 * returns without changing project. Errors in later parsing are not caught.
 */
using DoubleRaschel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

public class DataManager : MonoBehaviour
{
    public static void LoadData(ref Project project, string fileName)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, external DTDs or entities referenced by the file are not fetched.
        xmlDoc.XmlResolver = null;
        try
        {
            // Example: fileName "sample" reads Application.dataPath + "/Resources/sample.xml".
            string xmlString = File.ReadAllText(Application.dataPath + "/Resources/" + fileName + ".xml");
            xmlDoc.LoadXml(xmlString);
        }
        catch
        {
            // A false flag marks the failed load, so ProgramManager skips UI setup and
            // UIManager.Updated shows only the popup.
            UIManager.CantFindFile = false;
            return;
        }

        XmlNode environmentNode = xmlDoc.GetElementsByTagName("environment")[0];
        // If the type text matches none of the three branches below, project keeps whatever value
        // the caller passed in.
        string tmpType = environmentNode.SelectSingleNode("Project_type").Attributes[0].InnerText;
        if (tmpType == "Tricot")
        {
            project = new DoubleRaschel.Project(DoubleRaschel.ProjectType.ProjectTricot);
        }
        else if (tmpType == "DoubleRaschel")
        {
            project = new DoubleRaschel.Project(DoubleRaschel.ProjectType.ProjectDoubleRaschel);
        }
        else if (tmpType == "RaschelJacquard")
        {
            project = new DoubleRaschel.Project(DoubleRaschel.ProjectType.ProjectJacquard);
        }

        // Integer fields are parsed with the current culture, while floats use InvariantCulture so
        // a '.' decimal separator is expected on every machine.
        project.environment.course = int.Parse(environmentNode.SelectSingleNode("Course").Attributes[0].InnerText);
        project.environment.wpi = int.Parse(environmentNode.SelectSingleNode("WPI").Attributes[0].InnerText);
        project.environment.cpc = float.Parse(environmentNode.SelectSingleNode("CPC").Attributes[0].InnerText, CultureInfo.InvariantCulture);
        project.environment.width = int.Parse(environmentNode.SelectSingleNode("Width").Attributes[0].InnerText);

        XmlNode simulationNode = xmlDoc.GetElementsByTagName("simulationInfo")[0];
        project.simulationInfo.fTexCPC = float.Parse(simulationNode.SelectSingleNode("cpc").Attributes[0].InnerText, CultureInfo.InvariantCulture);
        project.simulationInfo.fTexWidth = float.Parse(simulationNode.SelectSingleNode("width").Attributes[0].InnerText, CultureInfo.InvariantCulture);
        project.simulationInfo.nFuzz = int.Parse(simulationNode.SelectSingleNode("fuzz").Attributes[0].InnerText);


        // GetElementsByTagName finds every "yarn" element anywhere in the document. They are
        // appended in document order, so a yarn's list index is its position in the file.
        XmlNodeList yarnNodeList = xmlDoc.GetElementsByTagName("yarn");
        for (int i = 0; i < yarnNodeList.Count; i++)
        {
            Yarn tmpYarn = new Yarn();
            XmlNode colorNode = yarnNodeList[i].SelectSingleNode("yarncolor").SelectSingleNode("RGB");
            // The colour attributes are read in reverse positional order: attribute 2 goes to r, 1
            // to g and 0 to b.
            tmpYarn.r = int.Parse(colorNode.Attributes[2].InnerText);
            tmpYarn.g = int.Parse(colorNode.Attributes[1].InnerText);
            tmpYarn.b = int.Parse(colorNode.Attributes[0].InnerText);
            tmpYarn.transparency = float.Parse(yarnNodeList[i].SelectSingleNode("transparency").InnerText, CultureInfo.InvariantCulture);
            tmpYarn.thickness = float.Parse(yarnNodeList[i].SelectSingleNode("thickness").InnerText, CultureInfo.InvariantCulture);
            tmpYarn.filaments = int.Parse(yarnNodeList[i].SelectSingleNode("filaments").InnerText);
            tmpYarn.contraction = float.Parse(yarnNodeList[i].SelectSingleNode("contraction").InnerText, CultureInfo.InvariantCulture);
            tmpYarn.reflection = float.Parse(yarnNodeList[i].SelectSingleNode("reflection").InnerText, CultureInfo.InvariantCulture);

            tmpYarn.Set_YarnMaterial(yarnNodeList[i].SelectSingleNode("material").InnerText);
            tmpYarn.Set_YarnType(yarnNodeList[i].SelectSingleNode("type").InnerText);
            project.yarns.yarnList.Add(tmpYarn);
        }

        XmlNode guidebarNode = xmlDoc.GetElementsByTagName("guidebar")[0];
        XmlNode barNode = guidebarNode.SelectSingleNode("bar_info");
        // The element children of bar_info are taken as front, pile and back in that order, so
        // child 2 feeds needle_back and child 1 feeds needle_pile.
        project.guidebar.needle_front = int.Parse(barNode.ChildNodes[0].Attributes[0].InnerText);
        project.guidebar.needle_back = int.Parse(barNode.ChildNodes[2].Attributes[0].InnerText);
        project.guidebar.needle_pile = int.Parse(barNode.ChildNodes[1].Attributes[0].InnerText);
        // The second attribute of bar_info chooses which attribute column holds the complete
        // counts: "False" selects column 1 and "True" selects column 2. Any other text leaves the
        // complete_needle values unchanged.
        if (barNode.Attributes[1].InnerText == "False")
        {
            project.guidebar.complete_needle_front = int.Parse(barNode.ChildNodes[0].Attributes[1].InnerText);
            project.guidebar.complete_needle_pile = int.Parse(barNode.ChildNodes[1].Attributes[1].InnerText);
            project.guidebar.complete_needle_back = int.Parse(barNode.ChildNodes[2].Attributes[1].InnerText);
        }
        else if (barNode.Attributes[1].InnerText == "True")
        {
            project.guidebar.complete_needle_front = int.Parse(barNode.ChildNodes[0].Attributes[2].InnerText);
            project.guidebar.complete_needle_pile = int.Parse(barNode.ChildNodes[1].Attributes[2].InnerText);
            project.guidebar.complete_needle_back = int.Parse(barNode.ChildNodes[2].Attributes[2].InnerText);
        }

        XmlNodeList barNodeList = xmlDoc.GetElementsByTagName("bar");
        for (int i = 0; i < barNodeList.Count; i++)
        {
            Bar tmpBar = new Bar();
            XmlNode patternNode = barNodeList[i].SelectSingleNode("threading");
            // Threading attributes 0, 1 and 3 are used, and attribute 2 is not read.
            tmpBar.xStart = int.Parse(patternNode.Attributes[0].InnerText);
            tmpBar.chainlink = int.Parse(patternNode.Attributes[1].InnerText);
            tmpBar.count = int.Parse(patternNode.Attributes[3].InnerText);
            XmlNodeList threadingNodeList = patternNode.SelectNodes("inout");
            for (int j = 0; j < threadingNodeList.Count; j++)
            {
                Threading tmpThreading = new Threading();
                // bool.Parse accepts "True" or "False" in any letter case and throws on any other
                // text.
                tmpThreading.type = bool.Parse(threadingNodeList[j].Attributes[0].InnerText);
                tmpThreading.count = int.Parse(threadingNodeList[j].Attributes[1].InnerText);
                tmpThreading.yarnIndex = int.Parse(threadingNodeList[j].Attributes[2].InnerText);

                if (threadingNodeList[j].Attributes[3].InnerText == "True")
                    tmpThreading.transparent = true;
                else if (threadingNodeList[j].Attributes[3].InnerText == "False")
                    tmpThreading.transparent = false;

                tmpThreading.transparent = bool.Parse(threadingNodeList[j].Attributes[3].InnerText);

                tmpBar.threadingList.Add(tmpThreading);
            }

            // The face comes from the bar's attribute 2 and decides which guide bar list receives
            // the bar. A face outside the three cases below drops the bar.
            tmpBar.SetBarFace(barNodeList[i].Attributes[2].InnerText);
            tmpBar.index = int.Parse(barNodeList[i].Attributes[1].InnerText);

            switch (tmpBar.face)
            {
                case DoubleRaschel.BarFace.FaceFront:
                    project.guidebar.frontbarList.Add(tmpBar);
                    break;
                case DoubleRaschel.BarFace.FacePile:
                    project.guidebar.pilebarList.Add(tmpBar);
                    break;
                case DoubleRaschel.BarFace.FaceBack:
                    project.guidebar.backbarList.Add(tmpBar);
                    break;
            }
        }

        XmlNode chainLinkNode = xmlDoc.GetElementsByTagName("chainlinks")[0];
        project.chainlinks.chainlinkCount = int.Parse(chainLinkNode.Attributes[0].InnerText);
        project.chainlinks.courseCount = int.Parse(chainLinkNode.Attributes[1].InnerText);
        // Assigning a fresh list discards any chainlinks the project already held.
        project.chainlinks.list_Chainlink = new List<Chainlink>();
        XmlNodeList chainLinkNodeList = chainLinkNode.SelectNodes("chainlink");
        for (int i = 0; i < chainLinkNodeList.Count; i++)
        {
            Chainlink tmpChainLink = new Chainlink();
            tmpChainLink.index = int.Parse(chainLinkNodeList[i].Attributes[0].InnerText);
            tmpChainLink.autocalc = int.Parse(chainLinkNodeList[i].Attributes[1].InnerText);
            tmpChainLink.courseList = new List<Course>();

            // Only course elements nested under a "courses" child are read.
            XmlNodeList courseNodeList = chainLinkNodeList[i].SelectSingleNode("courses").SelectNodes("course");
            for (int j = 0; j < courseNodeList.Count; j++)
            {
                Course tmpCourse = new Course();
                tmpCourse.isLoop = bool.Parse(courseNodeList[j].Attributes[0].InnerText);
                tmpCourse.isShearing = bool.Parse(courseNodeList[j].Attributes[1].InnerText);
                tmpCourse.isForce = bool.Parse(courseNodeList[j].Attributes[2].InnerText);
                tmpCourse.isRaise = bool.Parse(courseNodeList[j].Attributes[3].InnerText);
                tmpCourse.runin = int.Parse(courseNodeList[j].Attributes[4].InnerText);
                tmpCourse.defmmrack = int.Parse(courseNodeList[j].Attributes[5].InnerText);
                tmpCourse.mmarack = int.Parse(courseNodeList[j].Attributes[6].InnerText);
                // Attributes 7, 8 and 9 are mapped in reverse, to x2, x1 and y.
                tmpCourse.y = int.Parse(courseNodeList[j].Attributes[9].InnerText);
                tmpCourse.x1 = int.Parse(courseNodeList[j].Attributes[8].InnerText);
                tmpCourse.x2 = int.Parse(courseNodeList[j].Attributes[7].InnerText);
                tmpChainLink.courseList.Add(tmpCourse);
            }

            project.chainlinks.list_Chainlink.Add(tmpChainLink);
        }
    }
}
