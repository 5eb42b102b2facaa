<?xml version="1.0" encoding="utf-8"?>
<!-- Templates that the other stylesheets include. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <!-- the path of the element, without Root -->
  <xsl:template name="path">
    <xsl:for-each select="ancestor-or-self::*[parent::*]">
      <xsl:if test="position() > 1">/</xsl:if>
      <xsl:value-of select="name()"/>
    </xsl:for-each>
  </xsl:template>

  <!-- the result of a compared element (Diff.xsl's marks) -->
  <xsl:template name="result">
    <xsl:choose>
      <xsl:when test="@unique = 'false'">×(重複)</xsl:when>
      <xsl:when test="@match = 'true'">○</xsl:when>
      <xsl:when test="@match = 'short'">×(なし)</xsl:when>
      <xsl:when test="@match = 'extra'">×(余分)</xsl:when>
      <xsl:when test="@match">×</xsl:when>
      <xsl:otherwise>○</xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- a CSV field: the value in quotes, each quote doubled -->
  <xsl:template name="field">
    <xsl:param name="value"/>
    <xsl:text>"</xsl:text>
    <xsl:call-template name="quote">
      <xsl:with-param name="s" select="string($value)"/>
    </xsl:call-template>
    <xsl:text>"</xsl:text>
  </xsl:template>

  <xsl:template name="quote">
    <xsl:param name="s"/>
    <xsl:choose>
      <xsl:when test="contains($s, '&quot;')">
        <xsl:value-of select="concat(substring-before($s, '&quot;'), '&quot;&quot;')"/>
        <xsl:call-template name="quote">
          <xsl:with-param name="s" select="substring-after($s, '&quot;')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$s"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- the first $count of $nodes, a field each after a comma; empty fields where $nodes ends -->
  <xsl:template name="cells">
    <xsl:param name="nodes"/>
    <xsl:param name="count" select="1"/>
    <xsl:param name="i" select="1"/>
    <xsl:if test="$i &lt;= $count">
      <xsl:text>,</xsl:text>
      <xsl:call-template name="field">
        <xsl:with-param name="value" select="$nodes[$i]"/>
      </xsl:call-template>
      <xsl:call-template name="cells">
        <xsl:with-param name="nodes" select="$nodes"/>
        <xsl:with-param name="count" select="$count"/>
        <xsl:with-param name="i" select="$i + 1"/>
      </xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
