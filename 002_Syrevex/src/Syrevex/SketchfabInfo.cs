using UnityEngine;
using System.IO;
using System.Xml;

namespace Syrevex
{
	public class SketchfabInfo
	{
		/*** XML Parameter ***/
		private XmlDocument xmlDoc;
		private string path;
		private string fileInfo;
		private TextAsset textXml;
		
		/*** Local variable ***/
		public AccountInfo accountInfo;
		public ModelInfo modelInfo;

		/*************************
		*	Constructor
		**************************/
		public SketchfabInfo()
		{
			/*** Intialized two classes ***/
			accountInfo = new AccountInfo();
			modelInfo = new ModelInfo();

			/*** Set Default Value ***/
			accountInfo.account_user_email = string.Empty;
			accountInfo.account_user_apitoken = string.Empty;
			accountInfo.account_verified = false;
			
			modelInfo.model_Uploadfile = string.Empty;
			modelInfo.model_Name = string.Empty;
			modelInfo.model_Tags = string.Empty;
			modelInfo.model_Description = string.Empty;
			modelInfo.model_UID = string.Empty;
		}

		/*************************
		*	Functions
		**************************/
		//Load the XML file from the given path if it exists
		void loadXMLFromAssest(string filePath)
		{
			xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			if (File.Exists(filePath)) {
				xmlDoc.LoadXml(File.ReadAllText(filePath));
			}
		}

		//Parsing Data from XML file.
		void parseXml()
		{
			//Select AccountInfo node from XML file
			XmlNode node = xmlDoc.SelectSingleNode("/SketchfabConfiguration/AccountInfo");

			//Store the account settings if they exist
			if (node != null)
			{

				//Store the AccountUserEmail into local variable.
				if(node.SelectSingleNode("AccountUserEmail") != null)
				{
					accountInfo.account_user_email = node.SelectSingleNode("AccountUserEmail").InnerText;
				}
				else
				{
					accountInfo.account_user_email = string.Empty;
				}

				//Store the AccountUserApitoken
				if(node.SelectSingleNode("AccountUserApitoken") != null)
				{
					accountInfo.account_user_apitoken = node.SelectSingleNode("AccountUserApitoken").InnerText;
				}
				else
				{
					accountInfo.account_user_apitoken = string.Empty;
				}

				//Store the AccountVerified
				if(node.SelectSingleNode("AccountVerified") != null)
				{
					string account_verified = node.SelectSingleNode("AccountVerified").InnerText;
					accountInfo.account_verified = (account_verified == "Yes")? true : false;
				}
				else
				{
					accountInfo.account_verified = false;
				}

			}
			else
			{
				accountInfo.account_user_email = string.Empty;
				accountInfo.account_user_apitoken = string.Empty;
				accountInfo.account_verified = false;	
			}

			//Select ModelInfo node from XML file
			XmlNode modelNode = xmlDoc.SelectSingleNode("/SketchfabConfiguration/ModelInfo");

			//Store the model information if it exists
			if (modelNode != null)
			{
				//Store the ModelUploadfile into local variable.
				if(modelNode.SelectSingleNode("ModelUploadfile") != null)
				{
					modelInfo.model_Uploadfile = modelNode.SelectSingleNode("ModelUploadfile").InnerText;
				}
				else
				{
					modelInfo.model_Uploadfile = string.Empty;
				}

				//Store the ModelName
				if(modelNode.SelectSingleNode("ModelName") != null)
				{
					modelInfo.model_Name = modelNode.SelectSingleNode("ModelName").InnerText;
				}
				else
				{
					modelInfo.model_Name = string.Empty;
				}
				
				//Store the ModelTags
				if(modelNode.SelectSingleNode("ModelTags") != null)
				{
					modelInfo.model_Tags = modelNode.SelectSingleNode("ModelTags").InnerText;
				}
				else
				{
					modelInfo.model_Tags = string.Empty;
				}
				
				//Store the ModelDesc
				if(modelNode.SelectSingleNode("ModelDesc") != null)
				{
					modelInfo.model_Description = modelNode.SelectSingleNode("ModelDesc").InnerText;
				}
				else
				{
					modelInfo.model_Description = string.Empty;
				}

				//Store the ModelUID
				if(modelNode.SelectSingleNode("ModelUID") != null)
				{
					modelInfo.model_UID = modelNode.SelectSingleNode("ModelUID").InnerText;
				}
				else
				{
					modelInfo.model_UID = string.Empty;
				}
								
			}
			else
			{
				modelInfo.model_Uploadfile = string.Empty;
				modelInfo.model_Name = string.Empty;
				modelInfo.model_Tags = string.Empty;
				modelInfo.model_Description = string.Empty;
				modelInfo.model_UID = string.Empty;	
			}
		}

		public void ReadXML(string filePath)
		{
			loadXMLFromAssest(filePath);
			parseXml();
		}

		public void WriteXML(string filePath)
		{
			//Create a XML
			XmlDocument xmlDoc = new XmlDocument();

			// Add the xml declaration section
		    XmlNode xmlnode  = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
		    xmlDoc.AppendChild(xmlnode);

		    //Add the root node
		    XmlNode root = xmlDoc.CreateElement("SketchfabConfiguration");
		   	xmlDoc.AppendChild(root);

		    //Create a AccountInfo node to store child nodes.
		    XmlNode accountinfo = xmlDoc.CreateElement("AccountInfo");
		  		    
		    //Create the child nodes
		    XmlNode aUserEMail = xmlDoc.CreateElement("AccountUserEmail");
		    aUserEMail.InnerText = accountInfo.account_user_email;
		    accountinfo.AppendChild(aUserEMail);
		 
		    XmlNode aUserAPItoken = xmlDoc.CreateElement("AccountUserApitoken");
		    aUserAPItoken.InnerText = accountInfo.account_user_apitoken;
		    accountinfo.AppendChild(aUserAPItoken);

		    XmlNode aUserVerified = xmlDoc.CreateElement("AccountVerified");
		    aUserVerified.InnerText = (accountInfo.account_verified)? "Yes" : "No";
		    accountinfo.AppendChild(aUserVerified);

		    //Add the new node to the document root node
		    root.AppendChild(accountinfo);
		    
		    //Create a ModelInfo node to store child nodes.
		    XmlNode modelinfo = xmlDoc.CreateElement("ModelInfo");
		  		    
		    //Create the child nodes
		    XmlNode mUploadfile = xmlDoc.CreateElement("ModelUploadfile");
		    mUploadfile.InnerText = modelInfo.model_Uploadfile;
		    modelinfo.AppendChild(mUploadfile);
		 
		    XmlNode mName = xmlDoc.CreateElement("ModelName");
		    mName.InnerText = modelInfo.model_Name;
		    modelinfo.AppendChild(mName);

		    XmlNode mTags = xmlDoc.CreateElement("ModelTags");
		    mTags.InnerText = modelInfo.model_Tags;
		    modelinfo.AppendChild(mTags);

		    XmlNode mDesc = xmlDoc.CreateElement("ModelDesc");
		    mDesc.InnerText = modelInfo.model_Description;
		    modelinfo.AppendChild(mDesc);

		    XmlNode mUID = xmlDoc.CreateElement("ModelUID");
		    mUID.InnerText = string.Empty;
		    modelinfo.AppendChild(mUID);

		    //Add the new node to the document root node
		    root.AppendChild(modelinfo);

			xmlDoc.Save(filePath);
		}

		/*************************
		*	Account Info
		**************************/
		public class AccountInfo
		{
			public string account_user_email;
			public string account_user_apitoken;
			public bool account_verified;
		}

		/*************************
		*	Model Info
		**************************/
		public class ModelInfo
		{
			public string model_Uploadfile;
			public string model_Name;
			public string model_Tags;
			public string model_Description;
			public string model_UID;
		}
	}
}
