<?xml version="1.0" encoding="utf-8"?>
<!-- The master's line of the inventory CSV: a device's line (CSV_Inventory.xslt) marked as the master. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="CSV_Inventory.xslt"/>
  <xsl:template name="kind">マスター</xsl:template>
</xsl:stylesheet>
