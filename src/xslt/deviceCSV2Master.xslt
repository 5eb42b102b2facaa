<?xml version="1.0" encoding="utf-8"?>
<!-- The master's line of ExportAllOne's CSV: a device's line (deviceCSV2.xslt) marked as the master. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="deviceCSV2.xslt"/>
  <xsl:template name="kind">マスター</xsl:template>
</xsl:stylesheet>
